/*
 * Media control surface that exposes time labels, playback progress, playing state and volume
 * settings as dependency properties. Changes to Progress, Volume and VolumeMuted are raised as
 * bubbling routed events that carry the new value. Muting stores the template volume slider's
 * value in _originalVolume and animates the slider to 0, and unmuting animates it back to the
 * stored value. A left click on an animated slider cancels the animation in place. Three
 * converters map a volume of 0 to 100 onto a position and two gradient offsets.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Windows.Input;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public partial class MediaPlate : UserControl
    {
        /// <summary>
        /// Loaded is hooked before InitializeComponent. volumeSlider is found once the template is
        /// applied here, so muting before Loaded runs works too.
        /// </summary>
        public MediaPlate()
        {
            this.Loaded += new RoutedEventHandler(MediaPlate_Loaded);            
            InitializeComponent();
            // Volume is its default of 50 at this point unless InitializeComponent assigned
            // another value.
            _originalVolume = this.Volume;
            this.ApplyTemplate();
            // The template must contain a FillSlider named volumeSlider; otherwise this field is
            // null and the mute callback fails when it dereferences it.
            this.volumeSlider = this.GetTemplateChild("volumeSlider") as IXVEVO.PelnoRex.Zalrilix.FillSlider;
        }

        void MediaPlate_Loaded(object sender, RoutedEventArgs e)
        {
            // Looks the slider up again after loading, so the field refers to the slider in the
            // template that is currently applied.
            this.volumeSlider = this.GetTemplateChild("volumeSlider") as IXVEVO.PelnoRex.Zalrilix.FillSlider;
        }
        public static readonly DependencyProperty CurrentTimeProperty = DependencyProperty.Register("CurrentTime", typeof(string), typeof(MediaPlate), new PropertyMetadata(""));
        public static readonly DependencyProperty RemainingTimeProperty = DependencyProperty.Register("RemainingTime", typeof(string), typeof(MediaPlate), new PropertyMetadata(""));
        /// <summary>
        /// Progress, Volume and VolumeMuted register callbacks that raise routed events. The
        /// callbacks run only when the value actually changes, so setting the same value again
        /// raises nothing.
        /// </summary>
        public static readonly DependencyProperty ProgressProperty = DependencyProperty.Register("Progress", typeof(double), typeof(MediaPlate), new PropertyMetadata((double)0, OnProgressChanged));
        public static readonly DependencyProperty IsPlayingProperty = DependencyProperty.Register("IsPlaying", typeof(bool), typeof(MediaPlate), new PropertyMetadata(true));
        public static readonly DependencyProperty VolumeProperty = DependencyProperty.Register("Volume", typeof(double), typeof(MediaPlate), new PropertyMetadata((double)50, OnVolumeChanged));
        public static readonly DependencyProperty VolumeMutedProperty = DependencyProperty.Register("VolumeMuted", typeof(bool), typeof(MediaPlate), new PropertyMetadata(false, OnVolumeMutedChanged));
        public static readonly DependencyProperty VolumeShowingProperty = DependencyProperty.Register("VolumeShowing", typeof(bool), typeof(MediaPlate), new PropertyMetadata(false));

        /// <summary>
        /// All three events bubble, so ancestor elements can handle them as well as this control.
        /// </summary>
        public static readonly RoutedEvent ProgressChangedEvent = EventManager.RegisterRoutedEvent("ProgressChanged", RoutingStrategy.Bubble, typeof(ProgressChangedEventHandler), typeof(MediaPlate));
        public static readonly RoutedEvent VolumeChangedEvent = EventManager.RegisterRoutedEvent("VolumeChanged", RoutingStrategy.Bubble, typeof(VolumeChangedEventHandler), typeof(MediaPlate));
        public static readonly RoutedEvent VolumeMuteChangedEvent = EventManager.RegisterRoutedEvent("VolumeMuteChanged", RoutingStrategy.Bubble, typeof(VolumeMuteChangedEventHandler), typeof(MediaPlate));


        double _xLoc;

        public string CurrentTime
        {
            get { return (string)this.GetValue(MediaPlate.CurrentTimeProperty); }
            set { this.SetValue(MediaPlate.CurrentTimeProperty, value); }
        }

        public string RemainingTime
        {
            get { return (string)this.GetValue(MediaPlate.RemainingTimeProperty); }
            set { this.SetValue(MediaPlate.RemainingTimeProperty, value); }
        }

        public double Progress
        {
            get { return (double)this.GetValue(MediaPlate.ProgressProperty); }
            set { this.SetValue(MediaPlate.ProgressProperty, value); }
        }

        static void OnProgressChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlate mediaPlate = d as MediaPlate;
            if (mediaPlate == null) return;
            // The new value is passed through unchanged, with this control as Source; no range
            // check is applied.
            ProgressChangedEventArgs args = new ProgressChangedEventArgs(ProgressChangedEvent, mediaPlate, (double)e.NewValue);
            mediaPlate.RaiseEvent(args);
        }

        public bool IsPlaying
        {
            get { return (bool)this.GetValue(MediaPlate.IsPlayingProperty); }
            set { this.SetValue(MediaPlate.IsPlayingProperty, value); }
        }

        public double Volume
        {
            get { return (double)this.GetValue(MediaPlate.VolumeProperty); }
            set { this.SetValue(MediaPlate.VolumeProperty, value); }
        }

        static void OnVolumeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlate mediaPlate = d as MediaPlate;
            if (mediaPlate == null) return;
            VolumeChangedEventArgs args = new VolumeChangedEventArgs(VolumeChangedEvent, mediaPlate, (double)e.NewValue);
            mediaPlate.RaiseEvent(args);
        }

        /// <summary>
        /// Slider value to restore on unmute; null means the restore animation is skipped.
        /// </summary>
        double? _originalVolume;

        private FillSlider volumeSlider;

        public bool VolumeMuted
        {
            get { return (bool)this.GetValue(MediaPlate.VolumeMutedProperty); }
            set { this.SetValue(MediaPlate.VolumeMutedProperty, value); }
        }

        static void OnVolumeMutedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaPlate mediaPlate = d as MediaPlate;
            if (mediaPlate == null) return;

            if ((bool)e.NewValue)
            {
                // Reads the slider's effective value, which is its animated value if an earlier
                // animation still holds.
                mediaPlate._originalVolume = mediaPlate.volumeSlider.Value;

                DoubleAnimation anim = new DoubleAnimation(0, new Duration(TimeSpan.FromMilliseconds(250)));
                // The animation holds 0 after 250 ms, so the slider shows 0 until the animation is
                // removed; Volume itself is not changed here.
                mediaPlate.volumeSlider.BeginAnimation(Slider.ValueProperty, anim);
            }
            else if (mediaPlate._originalVolume.HasValue)
            {
                // For example, muting at 60 stores 60, and unmuting later animates the slider from
                // 0 back to 60.
                DoubleAnimation anim = new DoubleAnimation(mediaPlate._originalVolume.Value, new Duration(TimeSpan.FromMilliseconds(250)));
                mediaPlate.volumeSlider.BeginAnimation(Slider.ValueProperty, anim);
            }

            // Raised in both directions, even when no restore animation ran.
            VolumeMuteChangedEventArgs args = new VolumeMuteChangedEventArgs(VolumeMuteChangedEvent, mediaPlate, (bool)e.NewValue);
            mediaPlate.RaiseEvent(args);
        }

        public bool VolumeShowing
        {
            get { return (bool)this.GetValue(MediaPlate.VolumeShowingProperty); }
            set { this.SetValue(MediaPlate.VolumeShowingProperty, value); }
        }

        public Button Pause
        {
            // Each of these template parts is looked up on every get and is null when the part is
            // missing or of another type.
            get { return this.GetTemplateChild("pause") as Button; }
        }

        public Slider Scrubber
        {
            get { return this.GetTemplateChild("progressSlider") as Slider; }
        }

        public FrameworkElement PlayIcon
        {
            get { return this.GetTemplateChild("PlayIcon") as FrameworkElement; }
        }

        public FrameworkElement PauseIcon
        {
            get { return this.GetTemplateChild("PauseIcon") as FrameworkElement; }
        }


        #region Events

        // Provide CLR accessors for the event
        public event ProgressChangedEventHandler ProgressChanged
        {
            add { AddHandler(ProgressChangedEvent, value); }
            remove { RemoveHandler(ProgressChangedEvent, value); }
        }

        /// <summary> Adds a handler for the VolumeChanged event.</summary>
        public event VolumeChangedEventHandler VolumeChanged
        {
            add { AddHandler(VolumeChangedEvent, value); }
            remove { RemoveHandler(VolumeChangedEvent, value); }
        }

        /// <summary> Adds a handler for the VolumeMuteChanged event.</summary>
        public event VolumeMuteChangedEventHandler VolumeMuteChanged
        {
            add { AddHandler(VolumeMuteChangedEvent, value); }
            remove { RemoveHandler(VolumeMuteChangedEvent, value); }
        }

        #endregion



        

        #region Events and Delegates
        /// <summary> Represents the method that will handle the ProgressChanged event.</summary>
        public delegate void ProgressChangedEventHandler(object sender, ProgressChangedEventArgs e);
        /// <summary> Represents the method that will handle the VolumeChanged event.</summary>
        public delegate void VolumeChangedEventHandler(object sender, VolumeChangedEventArgs e);
        /// <summary> Represents the method that will handle the VolumeMuteChanged event.</summary>
        public delegate void VolumeMuteChangedEventHandler(object sender, VolumeMuteChangedEventArgs e);
        #endregion



        private void volumeSlider_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // True after a mute or unmute animation, because a held animation stays applied to the
            // slider.
            if (volumeSlider.HasAnimatedProperties == true)
            {
                if (VolumeMuted == true)
                {
                    // Clearing the stored value before unmuting keeps the mute callback from
                    // starting a restore animation that would compete with this click.
                    _originalVolume = null;
                    VolumeMuted = false;
                }

                
                // Removing the animation alone would drop the slider back to its base value.
                // Copying the current animated value first and writing it back as a local value
                // keeps the displayed volume, for example 0 after a mute.
                double tempVolume = this.volumeSlider.Value;
                this.volumeSlider.BeginAnimation(Slider.ValueProperty, null);
                this.volumeSlider.Value = tempVolume;
            }
        }     
   }


    /// <summary>
    /// Maps a volume of 0 to 100 onto a position from -36.5 to 163.5; for example, volume 50 gives
    /// 0.5 × 200 − 36.5 = 63.5. The input must be a boxed double, or the unboxing cast throws.
    /// ConvertBack returns null, so the conversion only works one way.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class VolumeToButtonLocConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dVolume = (double)value;

            double dRatio = dVolume / 100;

            double LeftConvert = (dRatio * 200) - 36.5;
            return LeftConvert;
        }

        public object ConvertBack( object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture )
        {
            return null;
        }
    #endregion
    }

    /// <summary>
    /// Divides by 105 rather than 100, so 100 maps to about 0.952 and 50 maps to about 0.476.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class VolumeToGradientMidPointConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dVolume = (double)value;
            
            return dVolume/105;            
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }

    /// <summary>
    /// Divides by 100, so 0 to 100 maps to 0 to 1; for example, 50 gives 0.5.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class VolumeToGradientEndPointConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double dVolume = (double)value;
            return dVolume / 100;            
        }

        public object ConvertBack(object value, Type typeTarget, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
        #endregion
    }
}
