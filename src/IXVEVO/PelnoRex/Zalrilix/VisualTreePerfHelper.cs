/*
 * Shows a saved PNG snapshot of tagged content while a TransitionPresenter runs a transition, then
 * swaps the live element back in. Snapshots are keyed by the element's Tag and stored in a PreLoad
 * folder next to the executing assembly. CacheVisual and CacheIncomingVisualOnly each return
 * either the element itself or an Image of its snapshot. When they return a snapshot, isCaching
 * stays set until the TransitionCompleted handler puts cachedContent back. A snapshot is written
 * when content is replaced or, for new content, once it first has a non-zero size.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class VisualTreePerfHelper
    {
        /// <summary>
        /// cachedContent is the last tagged element passed in. TransitionCompleted restores it
        /// while isCaching is set.
        /// </summary>
        TransitionPresenter presenterReference;
        FrameworkElement cachedContent;
        bool isCaching;
        /// <summary>
        /// Marks elements that CacheIncomingVisualOnly has already handled. Only whether a local
        /// value is present is checked.
        /// </summary>
        private static readonly DependencyProperty ContentIsReadyProperty = DependencyProperty.RegisterAttached("ContentIsReady", typeof(bool), typeof(VisualTreePerfHelper));

        public VisualTreePerfHelper(TransitionPresenter presenter)
        {
            presenterReference = presenter;
            presenterReference.TransitionCompleted += new RoutedEventHandler(presenterReference_TransitionCompleted);
        }
        public FrameworkElement CacheVisual(FrameworkElement fe)
        {
            // The outgoing element is saved on every call, so its PNG is refreshed with its latest
            // appearance.
            if (cachedContent != null)
            {
                SavePreLoadImage(cachedContent);
            }
            // An untagged element is returned unchanged and does not replace cachedContent.
            if (fe.Tag != null)
            {
        		cachedContent = fe;
                if (IsPreLoadImageAvailable(fe.Tag.ToString()))
                {
                    isCaching = true;
                    return GetPreLoadImage(fe.Tag.ToString());
                }
                // When no snapshot exists yet, the live element is shown and saved once it first
                // has a size.
                HandleImageCaching(fe);
            }
            return fe;
        }
        public FrameworkElement CacheIncomingVisualOnly(FrameworkElement fe)
        {
            if (cachedContent != null)
            {
                if (cachedContent.Tag != null)
                {
                    if (!IsPreLoadImageAvailable(cachedContent.Tag.ToString()))
                    {
                        //Save the visual currently on page if pre-load image is not availabe
                        SavePreLoadImage(cachedContent);
                    }
                }
            }
            if (fe.Tag != null)
            {
                // Only the first pass for an element can substitute a snapshot. After it is marked
                // ready, later calls return the element directly.
                if (fe.ReadLocalValue(ContentIsReadyProperty) == DependencyProperty.UnsetValue)
                {
                    cachedContent = fe;
                    // A snapshot is substituted only when the presenter has a Transition set.
                    if (IsPreLoadImageAvailable(fe.Tag.ToString()) && presenterReference.Transition != null)
                    {
                        isCaching = true;
                        return GetPreLoadImage(fe.Tag.ToString());
                    }
                    fe.SetValue(ContentIsReadyProperty, true);
                }
            }
            return fe;
        }

        void presenterReference_TransitionCompleted(object sender, RoutedEventArgs e)
        {
            // Acts only after a snapshot was returned. The live content is assigned while
            // IsTransitionEnabled is false, and the flag is switched back on afterwards.
            if (isCaching)
            {
                isCaching = false;
                cachedContent.SetValue(ContentIsReadyProperty, true);
                TransitionPresenter presenter = sender as TransitionPresenter;
                presenter.IsTransitionEnabled = false;
                presenter.Content = cachedContent;
                presenter.IsTransitionEnabled = true;
            }
        }

        private void HandleImageCaching(FrameworkElement newContent)
        {
            newContent.SizeChanged += new SizeChangedEventHandler(newContent_SizeChanged);
        }

        void newContent_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                // SizeChanged can fire with a zero dimension. The handler stays attached until
                // both dimensions are positive, then detaches so the PNG is written once.
                if (element.ActualHeight > 0 && element.ActualWidth > 0)
                {
                    element.SizeChanged -= new SizeChangedEventHandler(newContent_SizeChanged);
                    SavePreLoadImage(element);
                }
            }
        }

        private void SavePreLoadImage(FrameworkElement element)
        {
            if (element.ActualWidth != 0)
            {
                // The pixel size includes the margins at 96 DPI, with fractions truncated. For
                // example, ActualWidth 400.6 with left and right margins of 10 gives 420 pixels.
                RenderTargetBitmap rtb = new RenderTargetBitmap(
                  (int)element.ActualWidth + (int)element.Margin.Left + (int)element.Margin.Right,
                  (int)element.ActualHeight + (int)element.Margin.Top + (int)element.Margin.Bottom,
                  96d, 96d, PixelFormats.Pbgra32);

                rtb.Render(element);
                TransformedBitmap scaledBitmap = new TransformedBitmap(rtb, new ScaleTransform(1.0, 1.0));

                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(scaledBitmap));
                // File.Create replaces any existing snapshot for the same Tag.
                string path = GetPreLoadImagePath(element.Tag.ToString());
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                using (FileStream fs = File.Create(path))
                {
                    encoder.Save(fs);
                }
            }
        }
        private bool IsPreLoadImageAvailable(string key)
        {
            return File.Exists(GetPreLoadImagePath(key));
        }
        private static string GetPreLoadImagePath(string key)
        {
            // Example: the Tag "Home" maps to the assembly folder plus \PreLoad\Home.png. Keys are
            // used unchanged as file names.
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\PreLoad\\" + key + ".png";
        }
        private Image GetPreLoadImage(string key)
        {
            Image img = new Image();
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            // The whole file is copied into memory and closed before decoding. The displayed image
            // therefore keeps no open handle on a PNG that SavePreLoadImage may later overwrite.
            FileStream fileStream = File.OpenRead(GetPreLoadImagePath(key));
            Byte[] b = new Byte[fileStream.Length];
            fileStream.Read(b, 0, (int)fileStream.Length);
            fileStream.Close();
            fileStream.Dispose();
            MemoryStream ms = new MemoryStream();
            ms.Write(b, 0, b.Length);
            // The decoder reads from the stream's position, so it starts again at the beginning.
            ms.Position = 0;
            bitmap.StreamSource = ms;
            bitmap.EndInit();
            img.Source = bitmap;
            // The placeholder carries the same Tag as the element it stands in for.
            img.Tag = key;
            return img;
        }
        public static void SetContentIsReady(FrameworkElement element, bool ready)
        {
            element.SetValue(ContentIsReadyProperty, ready);
        }
        public static bool GetContentIsReady(FrameworkElement element)
        {
            // An element with no value reads false, the default for a bool property registered
            // without metadata.
            return (bool)element.GetValue(ContentIsReadyProperty);
        }
    }
}
