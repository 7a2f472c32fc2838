/*
 * Declares a templated control that carries three image-valued dependency properties, one each for
 * the normal, hovered and pressed looks, for a style or template to bind to. The static
 * constructor runs once per type. It registers the three properties and points the default style
 * lookup at this class.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class MinimizeRestoreBtns : Control
    {
        public static readonly DependencyProperty MouseOverImageProperty;
        public static readonly DependencyProperty OriginalImageProperty;
        public static readonly DependencyProperty MousePressedImageProperty;

        static MinimizeRestoreBtns()
        {
            // Without this override the control keeps the default style key it inherits from
            // Control and does not pick up a style written for this type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata
                (typeof(MinimizeRestoreBtns), new FrameworkPropertyMetadata(typeof(MinimizeRestoreBtns)));
            // Each of the three properties defaults to null until a style, binding or setter
            // assigns it.
            MouseOverImageProperty = DependencyProperty.Register("MouseOverImage",
                typeof(ImageSource), typeof(MinimizeRestoreBtns),
                new UIPropertyMetadata(null));
            OriginalImageProperty = DependencyProperty.Register("OriginalImage",
                typeof(ImageSource), typeof(MinimizeRestoreBtns),
                new UIPropertyMetadata(null));
            MousePressedImageProperty = DependencyProperty.Register("MousePressedImage",
                typeof(ImageSource), typeof(MinimizeRestoreBtns),
                new UIPropertyMetadata(null));
        }

        #region Properties
        /// <summary>
        /// The wrappers only forward to GetValue and SetValue, so styles and bindings that set the
        /// property directly give the same result.
        /// </summary>
        public ImageSource MouseOverImage
        {
            get { return (ImageSource)GetValue(MouseOverImageProperty); }
            set { SetValue(MouseOverImageProperty, value); }
        }

        public ImageSource OriginalImage
        {
            get { return (ImageSource)GetValue(OriginalImageProperty); }
            set { SetValue(OriginalImageProperty, value); }
        }

        public ImageSource MousePressedImage
        {
            get { return (ImageSource)GetValue(MousePressedImageProperty); }
            set { SetValue(MousePressedImageProperty, value); }
        }

        #endregion
    }
}
