/*
 * Shows the details of one queue or episode entry picked from a list, animating its box art from
 * the item's place on screen into a rotating 3D panel and back again. Load stores the caller's
 * item, callback and element name, then fills the title, rating, stars and genres from the XML
 * document before starting the opening animation. Synopsis, cast and directors are downloaded on a
 * pool thread, and the result is applied on the UI thread only if currentMovieId still matches. A
 * size animation on GeometrySizeProperty resizes the viewport, panel, camera and mesh on every
 * tick. Back reverses the motion and calls the back callback with false; removal fades the whole
 * view and calls it with true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Media3D;
using System.Xml.Linq;
using System.Web;
using System.Text.RegularExpressions;
using IXVEVO.PelnoRex.Library.SCHelpers;

namespace IXVEVO.PelnoRex.Zalrilix
{
	public partial class MovieDetailView : UserControl
	{
		/// <summary>
		/// Static brush shared by every instance, used for the separator runs in BuildBulletList.
		/// </summary>
		private static Brush bulletForeground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#70FFFFFF"));
		/// <summary>
		/// Serves only as the target for the size animations. The code here never reads its value;
		/// each tick's size is taken from the clock in geometryTimeline_CurrentTimeInvalidated.
		/// </summary>
		private static DependencyProperty GeometrySizeProperty = DependencyProperty.Register("GeometrySize", typeof(Size), typeof(MovieDetailView));
		/// <summary>
		/// Size the box art grows to when the view opens, and shrinks from when it closes.
		/// </summary>
		private static Size ViewportFullSize = new Size(308, 889);
		/// <summary>
		/// Margin the viewport animates to on open; the close animation takes it back to zero.
		/// </summary>
		private static Thickness ViewportMargin = new Thickness(0, 0, 30, -380);

		/// <summary>
		/// Set true only when the opening fade-in completes with the view still open, and false on
		/// close. While it is true, the Completed handler of the ambient swing restarts it.
		/// </summary>
		private bool isBoxArtAmbientRotating;
		/// <summary>
		/// Kept in a field so its own Completed handler can start the same timeline again.
		/// </summary>
		private DoubleAnimation ambientAngleTimeline;

		/// <summary>
		/// Receives true after a removal and false after Back.
		/// </summary>
		private InstantQueueView.BackFromMovieDetailViewDelegate backDelegate;
		/// <summary>
		/// Rectangle of the selected item relative to this control. It is measured again at each
		/// open and each close.
		/// </summary>
		private Rect selectedItemBounds;
		/// <summary>
		/// Transform of BoxArtArea. The translate start and end values are the item's bottom-right
		/// corner minus this offset.
		/// </summary>
		private Matrix viewportOffset;
		/// <summary>
		/// Last path segment of the entry's id. It is passed to the player and used to drop late
		/// download results.
		/// </summary>
		private string currentMovieId;
		private FrameworkElement selectedItem;
		private string elementName;
		/// <summary>
		/// Set by the close animation so that a pending opening fade-in neither applies the mask
		/// nor restarts the rotation.
		/// </summary>
		private bool isClosed;

		public delegate void ExitPlayerViewDelegate();

		public MovieDetailView()
		{
			isBoxArtAmbientRotating = false;
			ambientAngleTimeline = null;

			backDelegate = null;
			selectedItemBounds = new Rect();
			viewportOffset = Matrix.Identity;
			currentMovieId = string.Empty;
			selectedItem = null;
			elementName = string.Empty;
			isClosed = false;

			this.InitializeComponent();
			// The light goes in at index 0, ahead of the children declared in XAML.
			this.BoxArtViewport.Children.Insert(0, Viewport3DHelper.CreateLight());

			this.Back.Click += (d, e) =>
			{
				this.AnimateMovieFromDetailViewToQueue();
			};
			this.Remove.Click += (d, e) =>
			{
				AnimationHelper.FadeIn(this.RemoveConfirmationBox);
			};
			this.RemoveCancel.Click += (d, e) =>
			{
				AnimationHelper.FadeOut(this.RemoveConfirmationBox);
			};
			this.RemoveConfirm.Click += (d, e) =>
			{
				AnimationHelper.FadeOut(this.RemoveConfirmationBox);
				this.RemoveFromQueue();
			};
			this.Play.Click += (d, e) =>
			{
				// Stops the rotation before playback; ExitPlayerView starts it again.
				this.AxisAngleRotation3D.BeginAnimation(AxisAngleRotation3D.AngleProperty, null);
				// A player that has been permanently closed is replaced with a new one before Load
				// is called.
				if (MainView.Instance.PlayerView.isPermanentlyClosed)
				{
					MainView.Instance.PlayerView = new PlayerView();
				}
				MainView.Instance.PlayerView.Load(this.Title.Text, this.currentMovieId, new ExitPlayerViewDelegate(this.ExitPlayerView));
			};
			// Column widths are recalculated on every resize of this control.
			this.SizeChanged += (d, e) =>
			{
				this.CheckContentForOverflow();
			};
		}

		/// <summary>
		/// Callback handed to the player; it resumes the ambient swing when the player exits.
		/// </summary>
		private void ExitPlayerView()
		{
			this.StartBoxArtAmbientRotation();
		}

		/// <summary>
		/// Fades the whole view out over 400 ms. When the fade completes it resets the view to the
		/// hidden, empty state that the next Load expects.
		/// </summary>
		private void RemoveFromQueue()
		{
			DoubleAnimation fadeOut = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(400)));
			fadeOut.Completed += (d, e) =>
			{
				// Passing null removes the running animation, so the local Opacity set below
				// actually takes effect.
				this.MovieDetailsBox.BeginAnimation(Grid.OpacityProperty, null);
				this.MovieDetailsBox.Visibility = Visibility.Hidden;
				this.MovieDetailsBox.Opacity = 0;
				this.Opacity = 0;
				this.Visibility = Visibility.Hidden;
				this.ClearMovieDetails();
				this.BeginAnimation(Grid.OpacityProperty, null);
				this.BoxArtViewport.BeginAnimation(Viewport3D.MarginProperty, null);
				this.BoxArtViewport.Margin = new Thickness(0);
				(this.BoxArtPanel.Parent as FrameworkElement).ClearValue(FrameworkElement.OpacityMaskProperty);
				this.AxisAngleRotation3D.BeginAnimation(AxisAngleRotation3D.AngleProperty, null);
			};
			this.BeginAnimation(MovieDetailView.OpacityProperty, fadeOut);
			// The caller is told of the removal at once, not when the fade ends.
			this.backDelegate(true);
		}

		/// <summary>
		/// The fields are set first because LoadMovieData reads elementName and selectedItem, and
		/// the opening animation measures selectedItem.
		/// </summary>
		public void Load(FrameworkElement selectedItem, int selectedItemIndex, XDocument document, InstantQueueView.BackFromMovieDetailViewDelegate backDelegate, string elementName)
		{
			this.backDelegate = backDelegate;
			this.selectedItem = selectedItem;
			this.elementName = elementName;
			this.LoadMovieData(document, selectedItemIndex);
			this.AnimateMovieFromQueueToDetailView();
		}

		private void LoadMovieData(XDocument document, int selectedItemIndex)
		{
			// Queue items use the title's "short" attribute; any other element name uses
			// "episode_short".
			string titleAttribute = "short";
			if (this.elementName != "queue_item")
			{
				titleAttribute = "episode_short";
			}

			// Takes the first element whose position text equals selectedItemIndex. ElementAt(0)
			// throws if there is none, and also throws if the entry has no synopsis link. Runtime,
			// ratings, cast, directors and categories stay lazy sequences that may be empty.
			var movieToDisplay = document.Descendants(elementName).Where(queueItem => queueItem.Element("position").Value == selectedItemIndex.ToString())
				.Select(queueItem => new
				{
					Id = queueItem.Element("id").Value,
					Title = queueItem.Element("title").Attribute(titleAttribute).Value,
					Year = queueItem.Element("release_year").Value,
					Runtime = from runtime in queueItem.Elements("runtime").Where(runtime => runtime != null)
							  select runtime.Value,
					BoxArt = queueItem.Element("box_art").Attribute("large").Value,
					UserRating = from averageRating in queueItem.Elements("average_rating").Where(averageRating => averageRating != null)
								 select averageRating.Value,
					SynopsisLocation = new Uri(
					  (from link in queueItem.Elements("link")
						where link.Attribute("title").Value == "synopsis"
						select link.Attribute("href").Value).ElementAt(0)
					 ),
					CastLocation =
					 from link in queueItem.Elements("link")
					 where link.Attribute("title").Value == "cast"
					 select link.Attribute("href").Value,
					DirectorsLocation =
					 from link in queueItem.Elements("link")
					 where link.Attribute("title").Value == "directors"
					 select link.Attribute("href").Value,
					MovieRating =
					 from category in queueItem.Elements("category")
					 where category.Attribute("scheme").Value == "http://api.zalrilix.com/categories/mpaa_ratings"
					 select category.Attribute("label").Value,
					TvRating =
					 from category in queueItem.Elements("category")
					 where category.Attribute("scheme").Value == "http://api.zalrilix.com/categories/tv_ratings"
					 select category.Attribute("label").Value,
					Categories =
					 from category in queueItem.Elements("category")
					 where category.Attribute("scheme").Value == "http://api.zalrilix.com/categories/genres"
					 select category.Attribute("label").Value
				}).ElementAt(0);

			// For example, an id ending in "/movies/12345" gives "12345". If the id has no slash,
			// LastIndexOf returns -1 and the whole id is kept.
			currentMovieId = movieToDisplay.Id.Substring(movieToDisplay.Id.LastIndexOf("/") + 1);

			if (this.elementName != "queue_item")
			{
				// For an episode, the heading is the parent queue item at InstantQueueView's
				// currentIndex, followed by the episode title and then the "episode" resource with
				// the index, both at size 30.
				string parentTitle = InstantQueueView.Instance.document.Descendants("queue_item")
					.Where(queueItem => queueItem.Element("position").Value == InstantQueueView.Instance.currentIndex.ToString())
					.Select(queueItem => queueItem.Element("title").Attribute("short").Value).ElementAt(0);

				// Setting Text replaces all inlines, so runs from an earlier load do not pile up.
				Title.Text = parentTitle + Environment.NewLine;
				Title.Inlines.Add(new Run(movieToDisplay.Title + Environment.NewLine) { FontSize = 30 });
				Title.Inlines.Add(new Run(FindResource("episode") as String + " " + selectedItemIndex.ToString()) { FontSize = 30 });
			}
			else
			{
				Title.Text = movieToDisplay.Title;
			}
			Year.Text = movieToDisplay.Year;

			// An MPAA label is preferred, then a TV label, then an empty string.
			if (movieToDisplay.MovieRating.Count() > 0)
			{
				Rating.Text = movieToDisplay.MovieRating.ElementAt(0);
			}
			else
			{
				Rating.Text = movieToDisplay.TvRating.FirstOrDefault() ?? string.Empty;
			}

			if (movieToDisplay.Runtime.Count() > 0)
			{
				// The runtime is read as seconds: 5820 gives 97 minutes, shown as "1h 37m". The
				// right margin of 19 is kept only while text is shown.
				TimeSpan runtime = TimeSpan.FromSeconds(double.Parse(movieToDisplay.Runtime.ElementAt(0)));
				Runtime.Text = string.Format("{0}h {1}m", runtime.Hours, runtime.Minutes);
				Runtime.Margin = new Thickness(0, 0, 19, 0);
			}
			else
			{
				Runtime.Text = string.Empty;
				Runtime.Margin = new Thickness(0, 0, 0, 0);
			}

			double rating = 0;
			// If this entry has no average_rating, the rating of the parent queue entry is used.
			// The feed writes "3.6" under any locale, so it is read with the invariant culture.
			if (movieToDisplay.UserRating == null || movieToDisplay.UserRating.Count() == 0)
			{
				rating = double.Parse(InstantQueueView.Instance.document.Descendants("queue_item")
					.Where(queueItem => queueItem.Element("position").Value == InstantQueueView.Instance.currentIndex.ToString())
					.Select(queueItem => queueItem.Element("average_rating").Value)
					.ElementAt(0), System.Globalization.CultureInfo.InvariantCulture);
			}
			else
			{
				rating = double.Parse(movieToDisplay.UserRating.ElementAt(0), System.Globalization.CultureInfo.InvariantCulture);
			}

			// Example: 3.6 gives wholeStars 3 and portion about 0.6. Children 5 to 7 are shown
			// whole, and child 8 is clipped to 60% of the width of child 0.
			int wholeStars = (int)Math.Floor(rating);
			double portion = rating - wholeStars;

			// All five filled stars are hidden first, so stars from the previous title do not
			// linger.
			for (int i = 0; i < 5; i++)
			{
				StarPanel.Children[5 + i].Visibility = Visibility.Hidden;
			}

			for (int i = 0; i < wholeStars; i++)
			{
				StarPanel.Children[5 + i].Visibility = Visibility.Visible;
				// Removes any partial clip left on this star by an earlier rating.
				StarPanel.Children[5 + i].Clip = null;
			}

			// A rating of exactly 5 has a portion of 0, so index 10 is never reached.
			if (portion > 0)
			{
				Image star = StarPanel.Children[0] as Image;
				StarPanel.Children[5 + wholeStars].Visibility = Visibility.Visible;
				(StarPanel.Children[5 + wholeStars] as Image).Clip = new RectangleGeometry(new Rect(0, 0, star.ActualWidth * portion, star.ActualHeight));
			}

			// Genres are shown in white; cast and directors are filled later by the download step.
			this.BuildBulletList(Genres, movieToDisplay.Categories, new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")));

			// An Image item reuses its source directly. Any other element is rendered into a
			// 284×405 bitmap at 110 DPI, and the bitmap is frozen.
			if (this.selectedItem is Image)
			{
				BoxArt.Source = ((this.selectedItem as Image).Source) as System.Windows.Media.Imaging.BitmapImage;
			}
			else
			{
				System.Windows.Media.Imaging.RenderTargetBitmap bmp = new System.Windows.Media.Imaging.RenderTargetBitmap(284, 405, 110, 110, PixelFormats.Pbgra32);
				bmp.Render(this.selectedItem);
				bmp.Freeze();
				BoxArt.Source = bmp;
			}

			// Cast and director links are optional and stay null when absent. The download step
			// then skips them.
			Uri directorsLocation = null;
			if (movieToDisplay.DirectorsLocation.Count() > 0)
			{
				directorsLocation = new Uri(movieToDisplay.DirectorsLocation.ElementAt(0));
			}

			Uri castLocation = null;
			if (movieToDisplay.CastLocation.Count() > 0)
			{
				castLocation = new Uri(movieToDisplay.CastLocation.ElementAt(0));
			}

			// BeginInvoke runs the downloads on a thread-pool thread so the UI thread is not
			// blocked. No callback is given and EndInvoke is never called.
			GetExtraZalrilixDataNotPresentDelegate work = this.GetExtraZalrilixDataNotPresent;
			work.BeginInvoke(movieToDisplay.SynopsisLocation, castLocation, directorsLocation, null, null);
		}

		private delegate void GetExtraZalrilixDataNotPresentDelegate(Uri synopsisLocation, Uri castLocation, Uri directorsLocation);

		private void GetExtraZalrilixDataNotPresent(Uri synopsisLocation, Uri castLocation, Uri directorsLocation)
		{
			// The id is captured before downloading so the UI step can tell whether another title
			// was loaded in the meantime.
			string movieId = this.currentMovieId;
			var synopsisDocument = MainView.ZalrilixFramework.GetArbitraryUrl(synopsisLocation);
			// Every entry is expected to have a synopsis document with a synopsis element.
			string synopsis = synopsisDocument.Element("synopsis").Value;

			IEnumerable<string> cast = null;
			if (castLocation != null)
			{
				var castDocument = MainView.ZalrilixFramework.GetArbitraryUrl(castLocation);
				cast = from person in castDocument.Descendants("person")
						select person.Element("name").Value;
			}

			IEnumerable<string> directors = null;
			if (directorsLocation != null)
			{
				var directorsDocument = MainView.ZalrilixFramework.GetArbitraryUrl(directorsLocation);
				directors = from person in directorsDocument.Descendants("person")
							select person.Element("name").Value;
			}

			// UI elements may only be changed on their owning thread. The cast and directors
			// queries are lazy, so they are enumerated here over documents that were already
			// downloaded. A late answer for a title that is no longer shown is dropped.
			this.Dispatcher.Invoke((System.Windows.Forms.MethodInvoker)delegate()
			{
				if (movieId != this.currentMovieId)
				{
					return;
				}

				this.Summary.Text = RemoveHtmlEntities(synopsis);

				if (cast != null)
				{
					this.BuildBulletList(this.Cast, cast, Brushes.White);
				}

				if (directors != null)
				{
					this.BuildBulletList(this.Directors, directors, Brushes.White);
				}

				// Widths are rechecked now and again at 400 ms and 1500 ms, after the new text has
				// had time to be laid out.
				AnimationHelper.Delay(TimeSpan.FromMilliseconds(400), () => this.CheckContentForOverflow());
				AnimationHelper.Delay(TimeSpan.FromMilliseconds(1500), () => this.CheckContentForOverflow());
				this.CheckContentForOverflow();
			});
		}

		/// <summary>
		/// Column ratios depend on the window layout: 0.57/0.43 in center90vw and 0.7/0.3 in
		/// fullwidth; any other state leaves them unchanged.
		/// </summary>
		private void CheckContentForOverflow()
		{
			if (((MainView)System.Windows.Application.Current.MainWindow).WindowLayoutState == LayoutState.center90vw)
			{
				MovieDetailColumn.Width = new GridLength(0.57, GridUnitType.Star);
				PosterColumn.Width = new GridLength(0.43, GridUnitType.Star);
			}
			else if (((MainView)System.Windows.Application.Current.MainWindow).WindowLayoutState == LayoutState.fullwidth)
			{
                MovieDetailColumn.Width = new GridLength(0.7, GridUnitType.Star);
                PosterColumn.Width = new GridLength(0.3, GridUnitType.Star);
			}

			// The 1 ms delay lets a layout pass run first, so ActualWidth reflects the new columns
			// before it is copied to the view box and the details box.
			AnimationHelper.Delay(TimeSpan.FromMilliseconds(1), () =>
			{
				this.MovieDetailsViewBox.Width = this.MovieDetailsStackPanel.ActualWidth;
				this.DetailsBox.Width = this.MovieDetailsStackPanel.ActualWidth;
				this.MovieDetailsViewBox.Margin = new Thickness(0, 0, 0, 0);
			});
		}

		private void AnimateMovieFromQueueToDetailView()
		{
			this.isClosed = false;

			// The offsets of the item's transform to this control give its top-left corner, which
			// is used with its actual size.
			var startPos = (this.selectedItem.TransformToVisual(this) as Transform).Value;
			selectedItemBounds = new Rect(startPos.OffsetX, startPos.OffsetY, this.selectedItem.ActualWidth, this.selectedItem.ActualHeight);
			this.Visibility = Visibility.Visible;
			this.Opacity = 1;
			// The details are hidden at first and fade in after the box art has moved.
			this.MovieDetailsBox.Visibility = Visibility.Hidden;
			this.MovieDetailsBox.Opacity = 0;

			viewportOffset = (this.BoxArtArea.TransformToVisual(this) as Transform).Value;

			// Simplify what we can
			RenderOptions.SetCachingHint(BoxArtViewport, CachingHint.Cache);
			RenderOptions.SetCacheInvalidationThresholdMinimum(BoxArtViewport, 40);

			// Clears the held values from a previous close animation so the local start values
			// below apply.
			this.BoxArtViewportTranslate.BeginAnimation(TranslateTransform.XProperty, null);
			this.BoxArtViewportTranslate.BeginAnimation(TranslateTransform.YProperty, null);
			// Example: an item's bottom-right corner at (500, 300) with BoxArtArea at (800, 100)
			// starts the viewport at (-300, 200), which then animates to (0, 0).
			this.BoxArtViewportTranslate.X = selectedItemBounds.Right - viewportOffset.OffsetX;
			this.BoxArtViewportTranslate.Y = selectedItemBounds.Bottom - viewportOffset.OffsetY;
			this.AxisAngleRotation3D.Angle = 0;

			DoubleAnimation tx = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(600)));
			tx.DecelerationRatio = 0.2;
			this.BoxArtViewportTranslate.BeginAnimation(TranslateTransform.XProperty, tx);
			// One timeline drives both axes to 0 over 600 ms.
			this.BoxArtViewportTranslate.BeginAnimation(TranslateTransform.YProperty, tx);

			ThicknessAnimation tm = new ThicknessAnimation(ViewportMargin, new Duration(TimeSpan.FromMilliseconds(600)));
			tm.DecelerationRatio = 0.2;
			this.BoxArtViewport.BeginAnimation(Viewport3D.MarginProperty, tm);

			DoubleAnimation shadowAnim = new DoubleAnimation(9, new Duration(TimeSpan.FromMilliseconds(400)));
			// Grows from the item's size to ViewportFullSize over 600 ms; the tick handler applies
			// every intermediate size.
			SizeAnimation geometryTimeline = new SizeAnimation(selectedItemBounds.Size, ViewportFullSize, new Duration(TimeSpan.FromMilliseconds(600)));
			geometryTimeline.DecelerationRatio = 0.2;
			geometryTimeline.CurrentTimeInvalidated += new EventHandler(geometryTimeline_CurrentTimeInvalidated);
			this.BeginAnimation(GeometrySizeProperty, geometryTimeline);
			DoubleAnimation reflectAnim = new DoubleAnimation(0.4, new Duration(TimeSpan.FromMilliseconds(800)));
			// The reflection becomes visible when its animation starts, after the 500 ms begin
			// time.
			reflectAnim.CurrentStateInvalidated += (d, e) => { this.BoxArtReflection.Visibility = Visibility.Visible; };
			reflectAnim.BeginTime = TimeSpan.FromMilliseconds(500);
			this.BoxArtReflection.BeginAnimation(Image.OpacityProperty, reflectAnim);

			this.MovieDetailsBox.Visibility = Visibility.Visible;
			DoubleAnimation fadeIn = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(600)));
			// Runs 1200 ms after the start, once the details are opaque. It blurs the reflection,
			// restores the caching hints and, unless the view was closed meanwhile, adds the edge
			// mask and starts the swing.
			fadeIn.Completed += (d, e) =>
			{
				DoubleAnimation anim = new DoubleAnimation(12, new Duration(TimeSpan.FromMilliseconds(400)));
				this.BoxArtReflectionBlur.BeginAnimation(BlurEffect.RadiusProperty, anim);
				RenderOptions.SetCachingHint(BoxArtViewport, CachingHint.Unspecified);
				RenderOptions.SetCacheInvalidationThresholdMinimum(BoxArtViewport, 0.707);
				if (!this.isClosed)
				{
					ImageBrush boxArtMask = new ImageBrush(this.FindResource("movie_anti_aliasing") as System.Windows.Media.Imaging.BitmapImage);
					boxArtMask.Stretch = Stretch.Fill;
					(this.BoxArtPanel.Parent as FrameworkElement).OpacityMask = boxArtMask;
					this.isBoxArtAmbientRotating = true;
					this.StartBoxArtAmbientRotation();
				}
			};
			fadeIn.BeginTime = TimeSpan.FromMilliseconds(600);
			this.MovieDetailsBox.BeginAnimation(Image.OpacityProperty, fadeIn);
		}

		private void AnimateMovieFromDetailViewToQueue()
		{
			// Set first so that a pending fade-in Completed handler skips the mask and the
			// rotation.
			this.isClosed = true;
			(this.BoxArtPanel.Parent as FrameworkElement).ClearValue(FrameworkElement.OpacityMaskProperty);
			var startPos = (this.selectedItem.TransformToVisual(this) as Transform).Value;
			selectedItemBounds = new Rect(startPos.OffsetX, startPos.OffsetY, this.selectedItem.ActualWidth, this.selectedItem.ActualHeight);

			DoubleAnimation reflectBlurOff = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(0)));
			this.BoxArtReflectionBlur.BeginAnimation(BlurEffect.RadiusProperty, reflectBlurOff);

			DoubleAnimation reflectFadeOut = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(50)));
			this.BoxArtReflection.BeginAnimation(Image.OpacityProperty, reflectFadeOut);

			viewportOffset = (this.BoxArtArea.TransformToVisual(this) as Transform).Value;

			// Keeps the ambient loop from restarting; the angle animation below takes over the
			// rotation.
			this.isBoxArtAmbientRotating = false;

			DoubleAnimation tx = new DoubleAnimation(selectedItemBounds.Right - viewportOffset.OffsetX, new Duration(TimeSpan.FromMilliseconds(600)));
			// The whole control is hidden when the X move ends, after 600 ms.
			tx.Completed += (d, e) =>
			{
				this.Visibility = Visibility.Hidden;
			};
			this.BoxArtViewportTranslate.BeginAnimation(TranslateTransform.XProperty, tx);
			tx = new DoubleAnimation(selectedItemBounds.Bottom - viewportOffset.OffsetY, new Duration(TimeSpan.FromMilliseconds(600)));
			this.BoxArtViewportTranslate.BeginAnimation(TranslateTransform.YProperty, tx);

			ThicknessAnimation tm = new ThicknessAnimation(new Thickness(0, 0, 0, 0), new Duration(TimeSpan.FromMilliseconds(600)));
			this.BoxArtViewport.BeginAnimation(Viewport3D.MarginProperty, tm);

			DoubleAnimation ra = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(600)));
			this.AxisAngleRotation3D.BeginAnimation(AxisAngleRotation3D.AngleProperty, ra);

			SizeAnimation geometryTimeline = new SizeAnimation(MovieDetailView.ViewportFullSize, selectedItemBounds.Size, new Duration(TimeSpan.FromMilliseconds(600)));
			geometryTimeline.CurrentTimeInvalidated += new EventHandler(geometryTimeline_CurrentTimeInvalidated);
			this.BeginAnimation(GeometrySizeProperty, geometryTimeline);

			DoubleAnimation fadeOut = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(200)));
			fadeOut.Completed += (d, e) =>
			{
				MovieDetailsBox.Visibility = Visibility.Hidden;
				this.ClearMovieDetails();
			};
			this.MovieDetailsBox.BeginAnimation(Grid.OpacityProperty, fadeOut);
			// The list is told to come back immediately, while the animations are still running.
			this.backDelegate(false);
		}

		/// <summary>
		/// Empties the synopsis and hides the cast and director panels. BuildBulletList makes them
		/// visible again on the next load.
		/// </summary>
		private void ClearMovieDetails()
		{
			this.MovieDetailsStackPanel.OpacityMask = null;
			this.Summary.Text = string.Empty;
			(this.Cast.Parent as Panel).Visibility = Visibility.Collapsed;
			this.Cast.Inlines.Clear();
			(this.Directors.Parent as Panel).Visibility = Visibility.Collapsed;
			this.Directors.Inlines.Clear();
		}

		/// <summary>
		/// Swings from 0 to 24 degrees over 20 s and back, 40 s in all. The Completed handler
		/// restarts it only while isBoxArtAmbientRotating is true.
		/// </summary>
		private void StartBoxArtAmbientRotation()
		{
			this.ambientAngleTimeline = new DoubleAnimation(0, 24, new Duration(TimeSpan.FromMilliseconds(20000)));
			this.ambientAngleTimeline.Completed += (d, e) =>
			{
				if (this.isBoxArtAmbientRotating)
				{
					this.AxisAngleRotation3D.BeginAnimation(AxisAngleRotation3D.AngleProperty, this.ambientAngleTimeline);
				}
			};
			this.ambientAngleTimeline.AutoReverse = true;
			this.AxisAngleRotation3D.BeginAnimation(AxisAngleRotation3D.AngleProperty, this.ambientAngleTimeline);
		}

		/// <summary>
		/// Reads the clock's current size between the timeline's From and To, both set in this
		/// file. That size is applied to the viewport, the panel, a camera built with 20, and a
		/// single quad mesh with a full 0-to-1 texture rectangle.
		/// </summary>
		private void geometryTimeline_CurrentTimeInvalidated(object sender, EventArgs e)
		{
			AnimationClock clock = sender as AnimationClock;
			SizeAnimation timeline = clock.Timeline as SizeAnimation;
			Size size = (Size)clock.GetCurrentValue(timeline.From, timeline.To);
			this.BoxArtViewport.Width = size.Width;
			this.BoxArtViewport.Height = size.Height;
			this.BoxArtPanel.Width = size.Width;
			this.BoxArtPanel.Height = size.Height;
			this.BoxArtViewport.Camera = Viewport3DHelper.CreateCamera(size, 20);
			this.BoxArtGeometry.Geometry = Viewport3DHelper.CreateMesh(new Point3D(0, 0, 0), new Vector3D(size.Width, 0, 0), new Vector3D(0, size.Height, 0), 1, 1, new Rect(0, 0, 1, 1));
		}

		/// <summary>
		/// Shows at most 7 items with a separator after each. The last inline, if any, is then
		/// removed, so ["A","B"] shows "A ● B".
		/// </summary>
		private void BuildBulletList(TextBlock block, IEnumerable<string> items, Brush foreground)
		{
			(block.Parent as Panel).Visibility = Visibility.Visible;
			block.Inlines.Clear();
			int i = 0;
			foreach (string item in items)
			{
				if (i < 7)
				{
					block.Inlines.Add(new Run() { Text = item, Foreground = foreground });
					block.Inlines.Add(new Run() { Text = "   ●   ", FontSize = 9, Foreground = MovieDetailView.bulletForeground, BaselineAlignment = BaselineAlignment.Center });
				}
				else
				{
					break;
				}
				i++;
			}
			// Removes the trailing separator. With no items nothing is added, but the parent panel
			// stays visible.
			if (i > 0)
			{
				block.Inlines.Remove(block.Inlines.Last());
			}
		}

		/// <summary>
		/// Removes tags with a non-greedy pattern, then decodes entities: "&lt;i&gt;A &amp;amp;
		/// B&lt;/i&gt;" becomes "A &amp; B".
		/// </summary>
		private static string RemoveHtmlEntities(String value)
		{
			value = Regex.Replace(value, @"<(.|\n)*?>", string.Empty);
			return HttpUtility.HtmlDecode(value);
		}
	}
}
