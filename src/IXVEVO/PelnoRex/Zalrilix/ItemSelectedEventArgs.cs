/*
 * Routed event data that carries the selected item, which is fixed when the object is built,
 * together with the routed event it belongs to.
 */
using System.Windows;


namespace IXVEVO.PelnoRex.Zalrilix
{
    public class ItemSelectedEventArgs : RoutedEventArgs
    {
        private object _selectedItem;

        public object SelectedItem
        {
            get { return _selectedItem; }
        }

        public ItemSelectedEventArgs(RoutedEvent id, object selectedItem)
        {
            RoutedEvent = id;
            _selectedItem = selectedItem;
        }

    }
}
