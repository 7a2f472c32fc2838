/*
 * Shows the episodes of one series as a rotating fan of cards that all carry the same poster art,
 * with the centered episode's title, rating and runtime shown beside the fan. LoadEpisodes fetches
 * an XML feed on a worker thread, numbers each catalog_title with a position child, and then fills
 * the fan on the UI thread. The fan's events for content, centering, rotation and selection are
 * answered by the handlers here. Selecting a card hands it to the shared detail view, whose
 * callback either restores this view or hides it and passes the result on to the delegate given to
 * LoadEpisodes.
 */
using IXVEVO.PelnoRex.InfoviewWindow;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;
using System.Xml.Linq;
using System.Net.Cache;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public partial class EpisodeView : UserControl
    {
        /// <summary>
        /// Feed set by LoadEpisodesCore; it is written on the worker thread and then read on the UI
        /// thread by LoadTitleAtIndex and when a card is selected.
        /// </summary>
        private XDocument document = null;
        private int currentIndex = 0;
        private int totalItems = 0;
        /// <summary>
        /// Card last selected; it is hidden while the detail view is open and shown again when that
        /// view returns without removal.
        /// </summary>
        private FanViewItem currentItem = null;
        /// <summary>
        /// Set by LoadEpisodes and called whenever the user leaves this view, so LoadEpisodes must
        /// run before Back is clicked.
        /// </summary>
        private InstantQueueView.BackFromMovieDetailViewDelegate backDelegate = null;
        private BitmapImage posterArt = null;
        /// <summary>
        /// The 25 ms fade-out makes the title lines vanish almost at once when rotation starts.
        /// </summary>
        private DoubleAnimation simpleFadeOut = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(25.0)));
        private DoubleAnimation simpleFadeIn = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(270.0)));
        /// <summary>
        /// This fade and simpleTrans2 get an 80 ms BeginTime in the constructor, so the second
        /// title line follows the first.
        /// </summary>
        private DoubleAnimation simpleFadeIn2 = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(270.0)));
        /// <summary>
        /// Slides the title lines up into place, from 10 and from 5 down to 0.
        /// </summary>
        private DoubleAnimation simpleTrans = new DoubleAnimation(10.0, 0.0, new Duration(TimeSpan.FromMilliseconds(250.0)));
        private DoubleAnimation simpleTrans2 = new DoubleAnimation(5.0, 0.0, new Duration(TimeSpan.FromMilliseconds(250.0)));
        public EpisodeView()
        {
            this.InitializeComponent();
            this.simpleTrans.DecelerationRatio = 1;
            this.simpleTrans2.DecelerationRatio = 1;
            this.simpleTrans2.BeginTime = TimeSpan.FromMilliseconds(80.0);
            this.simpleFadeIn2.BeginTime = TimeSpan.FromMilliseconds(80.0);
            
            this.Episodes.CenterItemIndex = 0;
            this.Episodes.CenterItemChanged += new FanView.CenterItemChangedEventHandler(this.Episodes_CenterItemChanged);
            this.Episodes.ContentRequest += new FanView.ContentRequestEventHandler(this.Episodes_ContentRequest);
            this.Episodes.FanItemSelected += new FanView.FanItemSelectedEventHandler(this.Episodes_FanItemSelected);
            this.Episodes.BeginRotating += new RoutedEventHandler(this.Episodes_BeginRotating);
            this.Episodes.FinishRotating += new RoutedEventHandler(this.Episodes_FinishRotating);

            // Keeps the 430-unit-high fan vertically centered: at ActualHeight 830 the top margin
            // is (830 - 430) / 2 = 200. The series title is lifted by 32 plus half the main
            // header's height, less half its own; header 80 and title 40 give -32 - 40 + 20 = -52.
            this.SizeChanged += (d, e) =>
            {
                this.Episodes.Margin = new Thickness(0.0, (this.ActualHeight - 430.0) / 2.0, 0.0, 0.0);
                this.UpdateItemSpacing();
                this.SeriesTitle.Margin = new Thickness(0.0, -32.0 - MainView.Instance.MainHeader.ActualHeight / 2.0 + this.SeriesTitle.ActualHeight / 2.0, 34.0, 0.0);
            };

            // Back hides this view and reports false, the same value the detail view passes when
            // nothing is removed.
            this.Back.Click += (d, e) =>
            {
                Hide();
                this.backDelegate(false);
            };
        }


        /// <summary>
        /// Title lines fade out as rotation starts and come back in Episodes_FinishRotating.
        /// </summary>
        private void Episodes_BeginRotating(object sender, RoutedEventArgs e)
        {
            this.MovieTitle.BeginAnimation(UIElement.OpacityProperty, this.simpleFadeOut);
            this.MovieTitle2.BeginAnimation(UIElement.OpacityProperty, this.simpleFadeOut);
        }

        void Episodes_FinishRotating(object sender, RoutedEventArgs e)
        {
            this.MovieTitle.BeginAnimation(UIElement.OpacityProperty, this.simpleFadeIn);
            this.MovieTitleTranslater.BeginAnimation(TranslateTransform.YProperty, this.simpleTrans);
            this.MovieTitle2.BeginAnimation(UIElement.OpacityProperty, this.simpleFadeIn2);
            this.MovieTitleTranslater2.BeginAnimation(TranslateTransform.YProperty, this.simpleTrans2);
        }

        private void UpdateItemSpacing()
        {
            // Skipped until the control has a width, which also keeps the division from being by
            // zero; width 900 gives 90 / 900 = 0.1.
            if (this.ActualWidth > 0.0)
            {
                this.Episodes.ItemSpacing = 90.0 / this.ActualWidth;
            }
        }

        private void Episodes_CenterItemChanged(object sender, CenterItemChangedRoutedEventArgs e)
        {
            // The index is matched against the 1-based position numbers written in
            // LoadEpisodesCore.
            this.LoadTitleAtIndex(e.Index);
        }

        private void Episodes_FanItemSelected(object sender, FanItemSelectedRoutedEventArgs e)
        {
            this.currentIndex = e.Index;
            this.currentItem = e.Item as FanViewItem;
            Grid grid = this.currentItem.Content as Grid;
            // Input is blocked and the chosen card hidden while the detail view takes over;
            // BackFromMovieDetailView undoes both.
            this.IsHitTestVisible = false;
            this.currentItem.Opacity = 0.0;

            InstantQueueView.BackFromMovieDetailViewDelegate callback = new InstantQueueView.BackFromMovieDetailViewDelegate(this.BackFromMovieDetailView);
            // The detail view gets the card's grid, its index, the whole feed and the callback
            // that brings control back here.
            MainView.Instance.movieDetailView.Load(grid, this.currentIndex, this.document, callback, "catalog_title");

            DoubleAnimation animation = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(300.0)));
            this.EpisodeBox.BeginAnimation(UIElement.OpacityProperty, animation);
            this.SeriesTitle.BeginAnimation(UIElement.OpacityProperty, animation);
            this.Back.BeginAnimation(UIElement.OpacityProperty, animation);

            animation = new DoubleAnimation(0.7, new Duration(TimeSpan.FromMilliseconds(300.0)));
            // FillBehavior.Stop makes the scale snap back to its base value once the 300 ms shrink
            // to 0.7 ends, while the opacity animations above hold at 0.
            animation.FillBehavior = FillBehavior.Stop;
            this.QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
            this.QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }

        private void Hide()
        {
            this.IsHitTestVisible = false;
            DoubleAnimation animation = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(300.0)));
            this.EpisodeBox.BeginAnimation(UIElement.OpacityProperty, animation);
            this.SeriesTitle.BeginAnimation(UIElement.OpacityProperty, animation);
            this.Back.BeginAnimation(UIElement.OpacityProperty, animation);

            // The fan zooms to 1.3 while fading, and is emptied only once the zoom completes, so
            // the cards stay on screen during it.
            animation = new DoubleAnimation(1.3, new Duration(TimeSpan.FromMilliseconds(300.0)));
            animation.Completed += (d, e) => { this.Episodes.ListSize = 0; };
            animation.FillBehavior = FillBehavior.Stop;
            this.QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
            this.QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
        }

        private void BackFromMovieDetailView(bool remove)
        {
            DoubleAnimation animation;
            this.IsHitTestVisible = true;
            // With remove set, this view closes as Back does, but reports true instead of false.
            if (remove)
            {
                Hide();
                this.backDelegate(remove);
            }
            else
            {
                this.IsHitTestVisible = true;
                animation = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(300.0)));
                // Fade-in and scale-up both wait 300 ms and then run for 300 ms; the hidden card
                // reappears only once the fade completes.
                animation.BeginTime = TimeSpan.FromMilliseconds(300.0);
                animation.Completed += (d, e) => { this.currentItem.Opacity = 1.0; };
                this.EpisodeBox.BeginAnimation(UIElement.OpacityProperty, animation);
                this.SeriesTitle.BeginAnimation(UIElement.OpacityProperty, animation);
                this.Back.BeginAnimation(UIElement.OpacityProperty, animation);

                // Starts explicitly from 0.7, the size the selection shrink ended at, because that
                // animation stopped and left the base value in place.
                animation = new DoubleAnimation(0.7, 1.0, new Duration(TimeSpan.FromMilliseconds(300.0)));
                animation.BeginTime = TimeSpan.FromMilliseconds(300.0);
                this.QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                this.QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
            }
        }

        public void LoadEpisodes(BitmapImage posterArt, Uri location, string seriesTitle, InstantQueueView.BackFromMovieDetailViewDelegate backDelegate)
        {
            this.backDelegate = backDelegate;
            MainView.Instance.LoadingView.Waiter.Show();

            AnimationHelper.FadeIn(this.SeriesTitle, 1.0, TimeSpan.FromMilliseconds(400.0), TimeSpan.FromMilliseconds(300.0));
            AnimationHelper.FadeIn(this.Back, 1.0, TimeSpan.FromMilliseconds(400.0), TimeSpan.FromMilliseconds(300.0));
            this.SeriesTitle.Text = seriesTitle;

            this.posterArt = posterArt;
            // Passing null removes any animation still holding EpisodeBox's opacity, such as the 0
            // left by Hide or the 1 from an earlier load, so the local value 0 takes effect until
            // the next fade-in.
            this.EpisodeBox.BeginAnimation(UIElement.OpacityProperty, null);
            this.EpisodeBox.Opacity = 0.0;

            LoadEpisodesDelegate worker = new LoadEpisodesDelegate(this.LoadEpisodesCore);
            // BeginInvoke runs LoadEpisodesCore on a thread-pool thread, so the fetch does not
            // block the UI thread.
            worker.BeginInvoke(location, null, null);
        }

        private delegate void LoadEpisodesDelegate (Uri location);
        private void LoadEpisodesCore(Uri location)
        {
            // Runs off the UI thread; every UI change below is marshalled through
            // Dispatcher.Invoke.
            this.document = MainView.ZalrilixFramework.GetArbitraryUrl(location);

            // On a null feed only the loading indicator is hidden and the fan is left as it was.
            if (this.document == null)
            {
                this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() => MainView.Instance.LoadingView.Waiter.Hide()), null);
                return;
            }

            // Numbers the titles 1, 2, 3 and so on in document order by appending a position
            // element to each; LoadTitleAtIndex finds titles through these numbers.
            var tracks = from title in document.Descendants("catalog_title") select title;
            int count = 1;
            foreach (XElement track in tracks)
            {
                track.Add(new XElement("position", count));
                count++;
            }

            this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(() =>
            {
                this.Episodes.EmptyContent();
                this.currentIndex = 0;
                this.totalItems = this.document.Descendants("catalog_title").Count();
                this.Episodes.ListSize = this.totalItems;
                this.UpdateItemSpacing();
                // With no titles the fan stays empty and EpisodeBox keeps the opacity 0 set in
                // LoadEpisodes.
                if (this.totalItems > 0)
                {
                    this.Episodes.MaximumItemRotation = this.totalItems;
                    // Position 1 is the first title in the feed.
                    this.LoadTitleAtIndex(1);
                    DoubleAnimation animator = new DoubleAnimation(1.0, new Duration(TimeSpan.FromMilliseconds(500.0)));
                    this.EpisodeBox.Visibility = Visibility.Visible;
                    this.EpisodeBox.BeginAnimation(UIElement.OpacityProperty, animator);
                    this.Episodes.RequestContent();
                }

                MainView.Instance.LoadingView.Waiter.Hide(); 
            }), null);
        }

        private void Episodes_ContentRequest(object sender, ContentRequestRoutedEventArgs e)
        {
            // Each card's content is built on request from its index.
            FanViewItem fanViewItem = e.OriginalSource as FanViewItem;
            fanViewItem.Content = this.LoadBoxArtAtIndex(e.Index);
        }

        /// <summary>
        /// Every card shows the same poster art and only the large number differs: it is index + 1,
        /// so index 0 is labeled 1. FindResource throws if no "episode" resource is found.
        /// </summary>
        private Grid LoadBoxArtAtIndex (int index)
        {
            Grid grid = new Grid { Background = Brushes.Black };
            grid.Children.Add(new Image { Stretch = Stretch.Fill, Source = posterArt });
            grid.Children.Add(new Border { BorderThickness = new Thickness(1), BorderBrush = Brushes.White, Opacity = 0.6 });
            // Negative top margins lift both labels above the card's top edge.
            grid.Children.Add(new TextBlock { FontSize = 80, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Top, Foreground = Brushes.White, Opacity = 0.5, Margin = new Thickness(0, -98, 0, 0), Text = (index + 1).ToString() });
            grid.Children.Add(new TextBlock { FontSize = 15, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top, Foreground = Brushes.White, Opacity = 1.0, Margin = new Thickness(10, -27, 0, 0), Text = (this.FindResource("episode") as string) });
            return grid;

        }

        private void LoadTitleAtIndex(int index)
        {
            // Requires a title whose position text equals index.ToString(), since ElementAt(0)
            // below throws on no match; the first match is used. Each matching title also needs a
            // title element with an episode_short attribute.
            var items = from queueItem in this.document.Descendants("catalog_title") where queueItem.Element("position").Value == index.ToString()
                        select new 
                        { 
                            Title = queueItem.Element("title").Attribute("episode_short").Value, 
                            Runtime = from runtime in queueItem.Elements("runtime") where runtime != null select runtime.Value,
                            MovieRating = from category in queueItem.Elements("category") where category.Attribute("scheme").Value == "http://api.zalrilix.com/categories/mpaa_ratings" select category.Attribute("label").Value,
                            TvRating = from category in queueItem.Elements("category") where category.Attribute("scheme").Value == "http://api.zalrilix.com/categories/tv_ratings" select category.Attribute("label").Value,
                        };

            var item = items.ElementAt(0);

            this.MovieTitle.Text = item.Title;

            // The MPAA rating wins. The TV rating is used only when no MPAA rating is present, and
            // with neither the label is empty.
            if (item.MovieRating.Count() > 0)
                this.MovieRating.Text = item.MovieRating.ElementAt(0);
            else
                this.MovieRating.Text = item.TvRating.FirstOrDefault() ?? string.Empty;

            // Runtime is read as seconds with the current culture: "5400" gives 1h 30m. Only the
            // Hours and Minutes parts are shown, so 90000 seconds (1 day 1 hour) shows as 1h 0m.
            // The right margin of 19 is dropped when the runtime is blank.
            if (item.Runtime.Count() > 0)
            {
                TimeSpan runtime = TimeSpan.FromSeconds(double.Parse(item.Runtime.ElementAt(0)));
                this.MovieRuntime.Text = String.Format("{0}h {1}m", runtime.Hours, runtime.Minutes);
                this.MovieRuntime.Margin = new Thickness(0, 0, 19, 0);
            }
            else
            {
                this.MovieRuntime.Text = String.Empty;
                this.MovieRuntime.Margin = new Thickness(0, 0, 0, 0);
            }

        }

    }
}
