/*
 * Plays a looping frame-by-frame wait animation by swapping CurrentImageUri among numbered PNG
 * resources on WPF's per-frame rendering callback, raising PropertyChanged for each new URI. Show
 * resets the frame counters, fades the control in and subscribes the frame handler. Hide fades the
 * control out and unsubscribes the handler, and a change to the AutoShow dependency property calls
 * one or the other. The constructor starts the control at zero opacity, so nothing shows before
 * the first Show.
 */
using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public partial class LayoutChangeWaitAnimation : UserControl, INotifyPropertyChanged
    {
        #region class level vars

                #region const
        /// <summary>
        /// Highest frame number; once the index reaches this value it turns downward.
        /// </summary>
        private const Int32 TOTAL_IMAGES = 215;
        #endregion

        #region private vars
        private Int32 _currentImage;
        /// <summary>
        /// Counts the frames skipped between image changes; the image only advances when this is 0.
        /// </summary>
        private Int32 _currentRenderSpeedStep;
        private Boolean _countingUp;
        /// <summary>
        /// Stays false until the index first passes 25, so the lower bound of 25 does not reverse
        /// the direction while the first upward run starts at 1.
        /// </summary>
        private Boolean _firstPassMade;
        /// <summary>
        /// Frames waited after each image change. With the default of 2 the image changes every
        /// third frame, as the step goes 0, 1, 2 and back to 0.
        /// </summary>
        private Int32 _renderSpeed = 2;

        /// <summary>
        /// The same delegate instance is added in Show and removed in Hide.
        /// </summary>
        private readonly EventHandler CompositionTarget_RenderingHandler;

        private Uri _backingImageUri, _currentImageUri;
        #endregion

        #region public vars
        public Uri BackingImageUri
        {
            get { return _backingImageUri; }
            set
            {
                if (this._backingImageUri != value)
                {
                    this._backingImageUri = value;
                    this.NotifyPropertyChanged("BackingImageUri");
                }
            }
        }

        public Uri CurrentImageUri
        {
            get { return _currentImageUri; }
            set
            {
                if (this._currentImageUri != value)
                {
                    this._currentImageUri = value;
                    this.NotifyPropertyChanged("CurrentImageUri");
                }
            }
        }

        public Int32 RenderSpeed
        {
            get { return _renderSpeed; }
            set
            {
                if (this._renderSpeed != value)
                {
                    this._renderSpeed = value;
                    this.NotifyPropertyChanged("RenderSpeed");
                }
            }
        }

        #endregion
        #endregion

        #region dependency properties

        public static readonly DependencyProperty AutoShowProperty = DependencyProperty.Register("AutoShow",
        typeof(Boolean), typeof(LayoutChangeWaitAnimation),
        new FrameworkPropertyMetadata(false, new PropertyChangedCallback(OnAutoShowChanged)));

        public Boolean AutoShow
        {
            get { return (Boolean)GetValue(AutoShowProperty); }
            set { SetValue(AutoShowProperty, value); }
        }

        #region static Handlers
        private static void OnAutoShowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LayoutChangeWaitAnimation lcwa = d as LayoutChangeWaitAnimation;

            // As a property-changed callback, this runs only when AutoShow actually changes; true
            // shows the control and false hides it.
            if (lcwa.AutoShow == true)
                lcwa.Show();
            else
                lcwa.Hide();
        }
        #endregion
        #endregion

        public LayoutChangeWaitAnimation()
        {
            this.Opacity = 0;

            this.CompositionTarget_RenderingHandler = CompositionTarget_Rendering;

            this.InitializeComponent();

            this.BackingImageUri = new Uri("pack://application:,,,/Resources/Images/LoadWait/_BG.png",
                UriKind.RelativeOrAbsolute);
        }

        #region public Methods
        public void Show()
        {
            this._currentImage = 1;
            this._currentRenderSpeedStep = 0;
            this._firstPassMade = false;
            this._countingUp = true;

            // add an animation if desired
            DoubleAnimation da = new DoubleAnimation(1,
                new Duration(TimeSpan.FromMilliseconds(150)));
            // After 150 ms the animation holds its end value of 1, which overrides the Opacity of
            // 0 set in the constructor.
            this.BeginAnimation(Grid.OpacityProperty, da);

            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
        }

        public void Hide()
        {
            // add an animation if desired
            DoubleAnimation da = new DoubleAnimation(0,
                new Duration(TimeSpan.FromMilliseconds(90)));
            this.BeginAnimation(Grid.OpacityProperty, da);

            // Frame changes stop at once, even though the fade-out still runs for 90 ms.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
        }
        #endregion

        #region private Methods
        

        private void CompositionTarget_Rendering(Object sender, EventArgs e)
        {
            if (this._currentRenderSpeedStep == 0)
            {
                String textForCurrentImage = this._currentImage.ToString();
                // Pads the number to three digits to match the resource file names; for example, 7
                // becomes "007" and 42 becomes "042".
                if (this._currentImage < 10)
                    textForCurrentImage = "00" + this._currentImage.ToString();
                else if (this._currentImage < 100)
                    textForCurrentImage = "0" + this._currentImage.ToString();

                this.CurrentImageUri = new Uri(
                    "pack://application:,,,/Resources/Images/LoadWait/waiting_animation20"
                    + textForCurrentImage + ".png",
                    UriKind.RelativeOrAbsolute);

                // The direction is decided before stepping. Starting at 1, the index climbs by 2
                // through odd numbers to 215, then falls to 25, and from then on it bounces
                // between 25 and 215.
                if (this._currentImage >= TOTAL_IMAGES)
                    this._countingUp = false;
                else if (this._currentImage <= 25 && this._firstPassMade)
                    this._countingUp = true;


                if (this._countingUp)
                {
                    this._currentImage++;
                    this._currentImage++;
                }
                else
                {
                    this._currentImage--;
                    this._currentImage--;
                }

                if (this._firstPassMade == false && this._currentImage > 25)
                    this._firstPassMade = true;


                this._currentRenderSpeedStep++;
            }
            else
            {
                // Counts up to RenderSpeed and then resets. A RenderSpeed of 0 or less still
                // leaves one skipped frame per image.
                if (this._currentRenderSpeedStep >= this._renderSpeed)
                    this._currentRenderSpeedStep = 0;
                else
                    this._currentRenderSpeedStep++;
            }
        }
        #endregion

        // Create the OnPropertyChanged method to raise the event 
        private void NotifyPropertyChanged(String property)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        
    }
}
