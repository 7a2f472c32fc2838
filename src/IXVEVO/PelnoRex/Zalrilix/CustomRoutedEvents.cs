/*
 * Routed event argument types that carry an index, plus the chosen item in the fan selection case,
 * alongside the routed event and its source. Each value is set once in the constructor and can
 * only be read afterwards, so handlers further along the route all see the same data.
 */
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class ContentRequestRoutedEventArgs : RoutedEventArgs
    {
        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
        }
        /// <summary>
        /// The index is stored exactly as given. No range check is made, so a negative or
        /// out-of-range value passes through to handlers.
        /// </summary>
        public ContentRequestRoutedEventArgs(RoutedEvent routedEvent, Object source, int index)
            : base(routedEvent, source)
        {
            _index = index;
        }
    }

    public class FanItemSelectedRoutedEventArgs : RoutedEventArgs
    {
        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
        }

        private Object _item;
        public Object Item
        {
            get
            {
                return _item;
            }
        }

        /// <summary>
        /// Item is kept as a plain object reference next to its index, and either may be null or
        /// unrelated. Nothing here checks that they agree.
        /// </summary>
        public FanItemSelectedRoutedEventArgs(RoutedEvent routedEvent, Object source, int index, Object item)
            : base(routedEvent, source)
        {
            _index = index;
            _item = item;
        }

    }

    public class CenterItemChangedRoutedEventArgs : RoutedEventArgs
    {
        private int _index;
        public int Index
        {
            get
            {
                return _index;
            }
        }
        public CenterItemChangedRoutedEventArgs(RoutedEvent routedEvent, Object source, int index)
            : base(routedEvent, source)
        {
            _index = index;
        }
    }

}
