/*
 * A Button that holds three image sources for its up, hover and pressed states. They are
 * registered as dependency properties so that XAML templates and bindings can use them. The class
 * only stores the images; nothing in it chooses which one is displayed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class ImageButton : Button
    {
        public ImageButton()
        {
        }
        /// <summary>
        /// Registered without metadata, so each image defaults to null until it is set.
        /// </summary>
        public static DependencyProperty UpProperty =
            DependencyProperty.Register("Up", typeof(ImageSource), typeof(ImageButton));
        public static DependencyProperty HoverProperty =
            DependencyProperty.Register("Hover", typeof(ImageSource), typeof(ImageButton));
        public static DependencyProperty DownProperty =
            DependencyProperty.Register("Down", typeof(ImageSource), typeof(ImageButton));

        public ImageSource Up
        {
            // The 'as' cast means a stored value that is not an ImageSource reads back as null.
            get { return GetValue(UpProperty) as ImageSource; }
            set { SetValue(UpProperty, value); }
        }
        public ImageSource Hover
        {
            get { return GetValue(HoverProperty) as ImageSource; }
            set { SetValue(HoverProperty, value); }
        }
        public ImageSource Down
        {
            get { return GetValue(DownProperty) as ImageSource; }
            set { SetValue(DownProperty, value); }
        }
    }
}
