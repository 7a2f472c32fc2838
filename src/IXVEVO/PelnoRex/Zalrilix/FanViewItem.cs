/*
 * A content control for one entry in the fan list. It exposes an IsSelected flag, stored as a
 * dependency property so that styles, triggers and bindings can react to it. The static
 * constructor makes the control look up its own default style, keyed by its type, rather than
 * inheriting ContentControl's.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /**
     * Represents each individual item of the fan list.
     */
    public class FanViewItem : ContentControl, INotifyPropertyChanged
    {
        /// <summary>
        /// The default is false, so an item counts as unselected until something sets the value.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register("IsSelected", typeof(bool), typeof(FanViewItem), new FrameworkPropertyMetadata(false));

        static FanViewItem()
        {
            // Without this override, the theme style for this type would never be applied and the
            // control would render with ContentControl's look.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FanViewItem), new FrameworkPropertyMetadata(typeof(FanViewItem)));
        }

        public bool IsSelected
        {
            get
            {
                return (bool)GetValue(IsSelectedProperty);
            }
            set
            {
                SetValue(IsSelectedProperty, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged = null;
        private void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
