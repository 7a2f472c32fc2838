/*
 * Shows the user's Zalrilix instant queue as a FanView carousel of box art, with the centered
 * item's title, rating and runtime above it. LoadQueue hands LoadQueueCore to a worker thread to
 * fetch an XDocument, then marshals back to the UI thread to size the carousel, which pulls box
 * art per slot through ContentRequest. Every lookup matches a queue_item's position text against
 * an index, so the shared document and those 1-based positions are the state all handlers rely on.
 * Selecting an item opens either the episode view or the movie detail view, and their callbacks
 * restore the carousel or remove the item first.
 */
namespace IXVEVO.PelnoRex.Zalrilix
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Windows.Threading;
    using System.Windows.Media.Animation;
    using System.Xml.Linq;
    /// <summary>
    /// This page is displayed after a user has logged in to Zalrilix.  It shows the content of the user's Zalrilix instant queue.
    /// </summary>
    public partial class InstantQueueView : UserControl
    {
        /// <summary>
        /// Set by every constructor call, so it refers to the most recently created view.
        /// </summary>
        internal static InstantQueueView Instance = null;

        /// <summary>
        /// Replaced on the worker thread in LoadQueueCore and read by the UI-thread handlers;
        /// RemoveItemFromQueue edits it in place, renumbering positions.
        /// </summary>
        internal XDocument document = null;
        /// <summary>
        /// Index reported by the last FanItemSelected; BackFromMovieDetailView passes it to
        /// RemoveItemFromQueue as the position to delete.
        /// </summary>
        internal int currentIndex = 0;
        private int totalItems = 0;
        /// <summary>
        /// The selected carousel item; hidden while the movie detail view is open and made visible
        /// again on return or removal.
        /// </summary>
        private FanViewItem currentItem = null;
        /// <summary>
        /// Starts true and is only set false when the first slide-in animation completes; while
        /// true, HD box art is loaded after a delay.
        /// </summary>
        private bool isInInitialLoad = true;

        /// <summary>
        /// The fade-out is kept very short so titles vanish almost at once when rotation starts.
        /// </summary>
        private DoubleAnimation simpleFadeOut = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(25)));
        private DoubleAnimation simpleFadeIn = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(270)));
        /// <summary>
        /// Its 80 ms BeginTime is set in the constructor, so the second title line fades in after
        /// the first.
        /// </summary>
        private DoubleAnimation simpleFadeIn2 = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(270)));
        /// <summary>
        /// Titles slide up into place from 10 and 5 units below during the fade-in.
        /// </summary>
        private DoubleAnimation simpleTrans = new DoubleAnimation(10, 0, new Duration(TimeSpan.FromMilliseconds(250)));
        private DoubleAnimation simpleTrans2 = new DoubleAnimation(5, 0, new Duration(TimeSpan.FromMilliseconds(250)));

        public InstantQueueView()
        {
            Instance = this;
            InitializeComponent();
            // A DecelerationRatio of 1 makes the slide slow down across its whole duration.
            this.simpleTrans.DecelerationRatio = 1;
            this.simpleTrans2.DecelerationRatio = 1;

            this.simpleTrans2.BeginTime = TimeSpan.FromMilliseconds(80);
            this.simpleFadeIn2.BeginTime = TimeSpan.FromMilliseconds(80);

            // Starts with the first slot centered.
            this.InstantQueue.CenterItemIndex = 0;

            this.InstantQueue.CenterItemChanged += new FanView.CenterItemChangedEventHandler(InstantQueue_CenterItemChanged);

            this.InstantQueue.ContentRequest += new FanView.ContentRequestEventHandler(InstantQueue_ContentRequest);
            this.InstantQueue.FanItemSelected += new FanView.FanItemSelectedEventHandler(InstantQueue_FanItemSelected);
            this.InstantQueue.BeginRotating += new RoutedEventHandler(InstantQueue_BeginRotating);
            this.InstantQueue.FinishRotating += new RoutedEventHandler(InstantQueue_FinishRotating);

            // Center the carousel when the page size changes
            this.SizeChanged += delegate(object d, SizeChangedEventArgs e)
            {
                // Vertically centers a 430-unit-tall carousel; for example, a height of 830 gives
                // a top margin of 200.
                this.InstantQueue.Margin = new Thickness(0, (this.ActualHeight - 430) / 2, 0, 0);
                this.UpdateItemSpacing();
                // Places the status block relative to half the main header's height so it lines up
                // with the header.
                this.QueueStatus.Margin = new Thickness(0, -32 - MainView.Instance.MainHeader.ActualHeight / 2 + QueueStatus.ActualHeight / 2, 34, 0);
            };
            Refresh.Click += delegate(object d, RoutedEventArgs e) { this.RefreshQueue(); };
            Settings.Click += delegate(object d, RoutedEventArgs e) { MainView.Instance.ShowSettings(); };
        }

        void InstantQueue_BeginRotating(object sender, RoutedEventArgs e)
        {
            // Both title lines fade out together while the carousel turns, so the old title is
            // never shown beside a moving item.
            this.MovieTitle.BeginAnimation(TextBlock.OpacityProperty, simpleFadeOut);
            this.MovieTitle2.BeginAnimation(TextBlock.OpacityProperty, simpleFadeOut);
        }
        void InstantQueue_FinishRotating(object sender, RoutedEventArgs e)
        {
            // The fade-in and slide start at once for the first line; the second line's animations
            // carry an 80 ms BeginTime, giving a staggered entrance.
            this.MovieTitle.BeginAnimation(TextBlock.OpacityProperty, simpleFadeIn);
            this.MovieTitleTranslater.BeginAnimation(TranslateTransform.YProperty, simpleTrans);

            this.MovieTitle2.BeginAnimation(TextBlock.OpacityProperty, simpleFadeIn2);
            this.MovieTitleTranslater2.BeginAnimation(TranslateTransform.YProperty, simpleTrans2);
        }

        private void UpdateItemSpacing()
        {
            // Skips the update before layout, when a zero width would make the division infinite.
            if (ActualWidth > 0)
            {
                // Keeps roughly 90 units between items whatever the width, as a fraction of it; a
                // width of 900 gives 0.1.
                InstantQueue.ItemSpacing = 90.0 / ActualWidth;
            }
        }

        /// <summary>
        /// Updates the information above the window when a new item is chosen as the center item.
        /// </summary>
        private void InstantQueue_CenterItemChanged(object sender, CenterItemChangedRoutedEventArgs e)
        {
            // The event index is compared directly with the 1-based position values in the
            // document.
            this.LoadTitleAtIndex(e.Index);
        }

        #region Selecting an Item and Animations
        /// <summary>
        /// Loads the movie detail view if an item is selected by the user.
        /// </summary>
        private void InstantQueue_FanItemSelected(object sender, FanItemSelectedRoutedEventArgs e)
        {
            // Kept for BackFromMovieDetailView, which removes this position if the detail view
            // asks for removal.
            currentIndex = e.Index;
            this.currentItem = e.Item as FanViewItem;
            Image poster = this.currentItem.Content as Image;
            // Disables clicks on the carousel until one of the Back callbacks turns them on again.
            QueueBox.IsHitTestVisible = false;
            var url = GetEpisodesUrl(currentIndex);
            // Stop lets the shrink animation snap back to full scale once it ends; the episode
            // branch switches this to HoldEnd so the box stays at 0.7.
            FillBehavior fb = FillBehavior.Stop;

            if (url != null)
            {
                // ElementAt(0) throws if no queue_item has this position.
                string title = document.Descendants("queue_item")
                    .Where(queueItem => queueItem.Element("position").Value == currentIndex.ToString())
                    .Select(queueItem => queueItem.Element("title").Attribute("short").Value).ElementAt(0);

                EpisodeView.Visibility = Visibility.Visible;
                EpisodeView.IsHitTestVisible = true;
                // The episode view calls this back when the user leaves; a true argument requests
                // removal.
                BackFromMovieDetailViewDelegate backFromEpisodeView = new BackFromMovieDetailViewDelegate(this.BackFromEpisodeView);

                EpisodeView.LoadEpisodes(poster.Source as BitmapImage, url, title, backFromEpisodeView);
                fb = FillBehavior.HoldEnd;
            }
            else
            {
                // The selected poster is hidden while the detail view shows its own copy, and is
                // restored when the user returns.
                this.currentItem.Opacity = 0.0;
                BackFromMovieDetailViewDelegate backFromMovieDetailView = new BackFromMovieDetailViewDelegate(this.BackFromMovieDetailView);

                MainView.Instance.movieDetailView.Load(poster, currentIndex, document, backFromMovieDetailView, "queue_item");
            }

            // The carousel fades to 0 and stays there, since the default fill behavior holds the
            // end value, until a Back callback animates it back.
            DoubleAnimation da = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(300)));
            QueueBox.BeginAnimation(Grid.OpacityProperty, da);

            AnimationHelper.FadeOut(this.QueueStatus);
            AnimationHelper.FadeOut(this.Settings);
            da = new DoubleAnimation(0.7, new Duration(TimeSpan.FromMilliseconds(300)));
            da.FillBehavior = fb;

            QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, da);
            QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, da);
        }

        /// <summary>
        /// Returns the href of the first link titled "episodes" under the queue_item at this
        /// position, or null when it has no such link. The inner Select produces a sequence per
        /// item, so the count check decides; ElementAt(0) throws when no item has the position.
        /// </summary>
        private Uri GetEpisodesUrl(int index)
        {
            // Finds the URL for the episodes that belong to the movie at index - this will be null if there are none
            var episodeOrMovie = document.Descendants("queue_item")
                .Where(queueItem => queueItem.Element("position").Value == index.ToString())
                .Select(queueItem => queueItem.Descendants("link")
                    .Where(links => links.Attribute("title").Value == "episodes")
                    .Select(links => links.Attribute("href").Value)).ElementAt(0);

            if (episodeOrMovie != null && episodeOrMovie.Count() > 0)
            {
                return new Uri(episodeOrMovie.ElementAt(0));
            }
            else
                return null;
        }

        /// <summary>
        /// The episode view's return path: removal defers to BackFromMovieDetailView, otherwise the
        /// carousel is restored from the held 0.7 scale.
        /// </summary>
        private void BackFromEpisodeView(bool remove)
        {
            if (remove)
            {
                // We want to remove the item from the queue, therefore this method will act as the one called by the movie detail view
                BackFromMovieDetailView(remove);
            }
            else
            {
                // Hit testing returns before the fade so the carousel accepts input as soon as the
                // user is back.
                QueueBox.IsHitTestVisible = true;
                // Delayed 200 ms so the episode view can leave before the queue reappears; the
                // same animation drives both QueueBox and QueueStatus.
                DoubleAnimation da = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(300)));
                da.BeginTime = TimeSpan.FromMilliseconds(200);
                // The episode view is collapsed only once the fade-in ends, so it remains visible
                // underneath until then.
                da.Completed += delegate { this.EpisodeView.Visibility = Visibility.Collapsed; };

                QueueBox.Visibility = Visibility.Visible;
                QueueBox.BeginAnimation(Grid.OpacityProperty, da);

                QueueStatus.Visibility = Visibility.Visible;
                QueueStatus.BeginAnimation(Grid.OpacityProperty, da);

                // Settings returns only to 0.2 opacity, its dimmed resting state.
                DoubleAnimation settingsFade = new DoubleAnimation(0.2, new Duration(TimeSpan.FromMilliseconds(300)));
                Settings.Visibility = Visibility.Visible;
                Settings.BeginAnimation(Image.OpacityProperty, settingsFade);

                // An explicit From of 0.7 matches the scale held by HoldEnd when the episode view
                // opened.
                da = new DoubleAnimation(0.7, 1, new Duration(TimeSpan.FromMilliseconds(300)));
                da.BeginTime = TimeSpan.FromMilliseconds(200);

                QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, da);
            }
        }

        /// <summary>
        /// Return path from the detail view; when removal is requested the queue is rebuilt first,
        /// and nothing fades back in if that leaves the list empty.
        /// </summary>
        private void BackFromMovieDetailView(bool remove)
        {
            QueueBox.IsHitTestVisible = true;
            if (remove)
            {
                this.RemoveItemFromQueue(currentIndex);
            }            
            // With an empty list RemoveItemFromQueue has already shown the empty-queue message and
            // faded the box out.
            if (InstantQueue.ListSize > 0)
            {
                DoubleAnimation da = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(300)));
                da.BeginTime = TimeSpan.FromMilliseconds(300);
                // The selected poster stays hidden until the carousel has fully faded in.
                da.Completed += delegate { currentItem.Opacity = 1.0; };

                QueueBox.Visibility = Visibility.Visible;
                QueueBox.BeginAnimation(Grid.OpacityProperty, da);

                QueueStatus.Visibility = Visibility.Visible;
                QueueStatus.BeginAnimation(Grid.OpacityProperty, da);

                DoubleAnimation settingsFade = new DoubleAnimation(0.2, new Duration(TimeSpan.FromMilliseconds(300)));
                Settings.Visibility = Visibility.Visible;
                Settings.BeginAnimation(Image.OpacityProperty, settingsFade);

                // No From value, so the scale animates from its current value, which is already 1
                // after the Stop fill behavior.
                da = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(300)));
                da.BeginTime = TimeSpan.FromMilliseconds(300);

                QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleXProperty, da);
                QueueBoxScaleTransform.BeginAnimation(ScaleTransform.ScaleYProperty, da);
            }
        }
        #endregion

        /// <summary>
        /// Removes an item from the instant queue.  Besides removing it from the queue, this will correct the queue_item positions and update the Fan View.
        /// </summary>
        /// <param name="index">The index of the item in the instant queue - 1 if the first item</param>
        private void RemoveItemFromQueue(int index)
        {
            // Items are visited in document order, which this method treats as position order when
            // it renumbers.
            var queues = from queueItem in document.Descendants("queue_item")
                         select queueItem;

            bool shouldChangePositions = false;
            XElement elementToRemove = null;
            foreach (XElement queueItem in queues)
            {
                // Every item after the match has its position lowered by one; removing position 2
                // from 1 to 4 turns 3 and 4 into 2 and 3.
                if (queueItem.Element("position").Value == index.ToString())
                {
                    elementToRemove = queueItem;
                    shouldChangePositions = true;
                }
                else
                {
                    if (shouldChangePositions)
                    {
                        queueItem.Element("position").Value = ((int.Parse(queueItem.Element("position").Value)) - 1).ToString();
                    }
                }
            }
            // The server-side removal runs asynchronously on a delegate thread and its returned
            // document is ignored; the local document is updated without waiting for it.
            RemoveQueueItemDelegate del = new RemoveQueueItemDelegate(MainView.ZalrilixFramework.RemoveQueueItem);
            // If no item has the given position, elementToRemove is null and this throws.
            del.BeginInvoke(elementToRemove.Element("id").Value, null, null);

            elementToRemove.Remove();
            // Restores the poster hidden by FanItemSelected before the slots are rebuilt.
            this.currentItem.Opacity = 1.0;

            // Clamped so an already-empty list cannot go to -1; a list of 5 becomes 4.
            int newTotal = (this.InstantQueue.ListSize - 1 > 0) ? this.InstantQueue.ListSize - 1 : 0;
            if (newTotal == 0)
            {
                AnimationHelper.FadeIn(QueueEmpty, 1, TimeSpan.FromMilliseconds(400), TimeSpan.FromMilliseconds(400));
                AnimationHelper.FadeOut(QueueBox);
            }
            // As in LoadQueueCore, the slots are rebuilt from 0, so the remaining ones do not keep
            // the angles of the slots they replace.
            this.InstantQueue.ListSize = 0;
            this.InstantQueue.ListSize = newTotal;
            this.TotalQueueSize.Text = newTotal.ToString();

            // Drops existing slot content and asks again, so each slot reloads box art for its
            // renumbered position.
            this.InstantQueue.EmptyContent();
            this.InstantQueue.RequestContent();
        }


        /// <summary>
        /// Reloads the queue from Zalrilix and redisplays the view.
        /// </summary>
        public void RefreshQueue()
        {
            // Shows the loading indicator here; LoadQueueCore hides it on both its outcomes.
            MainView.Instance.LoadingView.Waiter.Show();
            if (QueueEmpty.Opacity == 1)
            {
                // The queue is empty, so we need to make them disapear before we reload the queue
                AnimationHelper.FadeOut(QueueEmpty);
            }
            QueueBox.Visibility = Visibility.Hidden;
            QueueStatus.Opacity = 0;
            // The 500 ms delay lets the empty-queue fade finish before LoadQueue resets the view.
            AnimationHelper.Delay(TimeSpan.FromMilliseconds(500), delegate { this.LoadQueue(); });
        }

        #region Initial Loading of Queue from Zalrilix - Animations and Zalrilix Stuff

        /// <summary>
        /// Resets the queue UI to hidden and starts the fetch on a worker thread; the UI is rebuilt
        /// only once LoadQueueCore finishes.
        /// </summary>
        public void LoadQueue()
        {
            if (QueueEmpty.Opacity == 1)
            {
                AnimationHelper.FadeOut(this.QueueEmpty);
            }

            if (Settings.Visibility == Visibility.Visible)
            {
                AnimationHelper.FadeOut(Settings, 0, TimeSpan.FromMilliseconds(50));
            }

            // Clearing the running animations first is needed, because an animated Opacity would
            // override the local value of 0 set next.
            QueueBox.BeginAnimation(Grid.OpacityProperty, null);
            QueueBox.Opacity = 0;
            QueueBox.Visibility = Visibility.Hidden;
            QueueStatus.BeginAnimation(Grid.OpacityProperty, null);
            QueueStatus.Opacity = 0;
            QueueStatus.Visibility = Visibility.Hidden;

            LoadQueueDelegate dele = new LoadQueueDelegate(this.LoadQueueCore);
            // BeginInvoke runs LoadQueueCore on a thread-pool thread, so the network fetch does
            // not block the UI; no EndInvoke is called.
            dele.BeginInvoke(null, null);
        }

        /// <summary>
        /// Uses the ZalrilixFramework instance to pull down the queue from Zalrilix and display it.
        /// </summary>
        private void LoadQueueCore()
        {
            // Runs off the UI thread, so every control update below goes through
            // Dispatcher.Invoke, which blocks until the UI thread has run it.
            document = MainView.ZalrilixFramework.GetInstantQueue();
            // A null document is shown as an empty queue with zero counters instead of an error.
            if (document == null)
            {
                this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate
                {
                    MainView.Instance.LoadingView.Waiter.Hide();
                    CurrentQueueItem.Text = "0";
                    TotalQueueSize.Text = "0";
                    AnimationHelper.FadeIn(this.QueueEmpty);

                    DoubleAnimation settingsFade = new DoubleAnimation(0.2, new Duration(TimeSpan.FromMilliseconds(500)));
                    Settings.Visibility = Visibility.Visible;
                    Settings.BeginAnimation(Image.OpacityProperty, settingsFade);
                }));
            }
            else
            {
                // XDocument.Elements() yields the root element, whose start_index and
                // number_of_results children hold the paging data.
                var paging = (from elements in document.Elements()
                              select new
                              {
                                  StartIndex = elements.Element("start_index").Value,
                                  NumberOfResults = elements.Element("number_of_results").Value,
                              }).ElementAt(0);

                this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate
                {
                    // As in RemoveItemFromQueue, the list is reset to 0 before the new size so
                    // every slot is recreated.
                    this.InstantQueue.ListSize = 0;
                    this.currentIndex = 0;
                    this.CurrentQueueItem.Text = "1";
                    this.TotalQueueSize.Text = paging.NumberOfResults;
                    // int.Parse throws if number_of_results is not an integer.
                    this.totalItems = int.Parse(paging.NumberOfResults);
                    this.InstantQueue.ListSize = this.totalItems;
                    this.UpdateItemSpacing();

                    if (this.totalItems > 0)
                    {
                        this.InstantQueue.MaximumItemRotation = this.totalItems;
                        this.CurrentQueueItem.Text = "1";
                        // Positions are 1-based, so the first title is at 1 while the carousel's
                        // first slot is index 0.
                        this.LoadTitleAtIndex(1);

                        DoubleAnimation da = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(500)));
                        this.QueueBox.Visibility = Visibility.Visible;
                        this.QueueBox.BeginAnimation(Grid.OpacityProperty, da);
                        this.QueueStatus.Visibility = Visibility.Visible;
                        this.QueueStatus.BeginAnimation(Grid.OpacityProperty, da);

                        // Slides the carousel up from one page height below into place; on
                        // completion isInInitialLoad turns off, so later box art loads HD at once.
                        da = new DoubleAnimation(this.ActualHeight, 0, new Duration(TimeSpan.FromMilliseconds(500)));
                        da.Completed += delegate { this.isInInitialLoad = false; };
                        da.DecelerationRatio = 0.2;
                        this.QueueBoxTranslateTransform.BeginAnimation(TranslateTransform.YProperty, da);
                        // Starts the ContentRequest calls that fill each slot with box art.
                        this.InstantQueue.RequestContent();
                    }
                    else
                    {
                        this.CurrentQueueItem.Text = "0";
                        AnimationHelper.FadeIn(this.QueueEmpty);
                    }

                    // Settings fades to its dimmed 0.2 opacity on both branches; the loading
                    // indicator is hidden last.
                    DoubleAnimation settingsFade = new DoubleAnimation(0.2, new Duration(TimeSpan.FromMilliseconds(500)));
                    Settings.Visibility = Visibility.Visible;
                    Settings.BeginAnimation(Image.OpacityProperty, settingsFade);
                    MainView.Instance.LoadingView.Waiter.Hide();
                }));
            }
        }

        /// <summary>
        /// Requests the framework to download the box art at a particular index of the queue_items XELement
        /// </summary>
        private void InstantQueue_ContentRequest(object sender, ContentRequestRoutedEventArgs e)
        {
            // The event index is 0-based; LoadBoxArtAtIndex converts it to a position.
            FanViewItem item = e.OriginalSource as FanViewItem;
            item.Content = LoadBoxArtAtIndex(e.Index);
        }

        /// <summary>
        /// Generates an image from a framework provided string and sets it as the image at index in the queue
        /// </summary>
        private Image LoadBoxArtAtIndex(int index)
        {
            // Adds 1 to match the 1-based positions, so slot 0 loads position "1"; ElementAt(0)
            // throws if that position is missing.
            var boxArt = document.Descendants("queue_item").Where(queueItem => queueItem.Element("position").Value == (index + 1).ToString())
                .Select(queueItem => new
                {
                    BoxArt = queueItem.Element("box_art").Attribute("large").Value,
                }).ElementAt(0);

            Image image = new Image();
            image.Stretch = Stretch.Fill;
            // The large image is shown first, from cache when possible, and LoadBoxArtHD swaps in
            // the HD image later.
            image.Source = new BitmapImage(new Uri(boxArt.BoxArt), new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable));

            // During the initial load the high definition box art is requested after a short delay
            if (this.isInInitialLoad)
            {
                // Each call gets its own one-shot timer, stopped on its first tick, so HD
                // downloads wait 500 ms during the initial slide-in.
                DispatcherTimer timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromMilliseconds(500);
                timer.Tick += delegate
                {
                    timer.Stop();
                    LoadBoxArtHD(image, boxArt.BoxArt);
                };
                timer.Start();
            }
            else
            {
                LoadBoxArtHD(image, boxArt.BoxArt);
            }
            return image;
        }

        /// <summary>
        /// Builds the HD image URL from the large one and replaces the image's source once the
        /// bitmap is available.
        /// </summary>
        private void LoadBoxArtHD(Image image, string imageLocation)
        {
            System.Windows.Media.Imaging.BitmapImage source = new System.Windows.Media.Imaging.BitmapImage();
            source.BeginInit();
            // Replace large with ghd
            source.UriSource = new Uri(imageLocation.Replace("large", "ghd"));
            source.UriCachePolicy = new System.Net.Cache.RequestCachePolicy(System.Net.Cache.RequestCacheLevel.CacheIfAvailable);
            // Until the download completes, the large image stays in place.
            source.DownloadCompleted += delegate { image.Source = source; };
            source.EndInit();
            // When the bitmap is not downloading after EndInit, for example when it came from
            // cache, DownloadCompleted is not awaited and the source is set at once.
            if (!source.IsDownloading)
            {
                image.Source = source;
            }
        }
        #endregion

        #region Movie Details Updates

        /// <summary>
        /// Updates the labels when the center fan view item changes so that the user sees the name of that movie at the top.
        /// </summary>
        private void LoadTitleAtIndex(int index)
        {
            // The counter shows the position directly, since positions are 1-based.
            this.CurrentQueueItem.Text = index.ToString();
            // Runtime and the two rating lists are lazy queries, evaluated again by each Count and
            // ElementAt below.
            var queue_item = document.Descendants("queue_item")
                .Where(queueItem => queueItem.Element("position").Value == index.ToString())
                .Select(queueItem => new
                {
                    Title = queueItem.Element("title").Attribute("short").Value,
                    Runtime = queueItem.Elements("runtime").Where(runtime => runtime != null)
                                                .Select(runtime => runtime.Value),
                    MovieRating = queueItem.Elements("category").Where(category => category.Attribute("scheme").Value == "http://api.zalrilix.com/categories/mpaa_ratings")
                                                .Select(category => category.Attribute("label").Value),
                    TvRating = queueItem.Elements("category").Where(category => category.Attribute("scheme").Value == "http://api.zalrilix.com/categories/tv_ratings")
                                                .Select(category => category.Attribute("label").Value),
                }).ElementAt(0);

            MovieTitle.Text = queue_item.Title;
            // An MPAA rating takes precedence; a TV rating is used otherwise, and the label is
            // empty when there is neither.
            if (queue_item.MovieRating.Count() > 0)
            {
                MovieRating.Text = queue_item.MovieRating.ElementAt(0);
            }
            else
            {
                MovieRating.Text = queue_item.TvRating.FirstOrDefault() ?? string.Empty;
            }
            if (queue_item.Runtime.Count() > 0)
            {
                // Runtime is read as seconds; 5400 gives a span of 1 hour 30 minutes, shown as "1h
                // 30m".
                TimeSpan span = TimeSpan.FromSeconds(double.Parse(queue_item.Runtime.ElementAt(0)));
                MovieRuntime.Text = string.Format("{0}h {1}m", span.Hours, span.Minutes);
                // The right margin of 19 is kept only when a runtime is shown, so an empty runtime
                // takes no space.
                this.MovieRuntime.Margin = new Thickness(0, 0, 19, 0);
            }
            else
            {
                this.MovieRuntime.Text = string.Empty;
                this.MovieRuntime.Margin = new Thickness(0, 0, 0, 0);
            }
        }
        #endregion

        /// <summary>
        /// Public because the episode view and the movie detail view receive it as their way back
        /// to this view.
        /// </summary>
        public delegate void BackFromMovieDetailViewDelegate(bool remove);  //Defines the delegate used toremove an item from queue
        /// <summary>
        /// Used only to start LoadQueueCore asynchronously with BeginInvoke.
        /// </summary>
        private delegate void LoadQueueDelegate();
        /// <summary>
        /// Matches the framework's RemoveQueueItem signature so it can run asynchronously through
        /// BeginInvoke.
        /// </summary>
        private delegate System.Xml.Linq.XDocument RemoveQueueItemDelegate(string id);
    }
}
