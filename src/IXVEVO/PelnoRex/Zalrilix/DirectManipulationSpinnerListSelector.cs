/*
 * A list control that works as a spinner. Items get ListBoxItem containers, SelectedIndex decides
 * which container is marked selected, and a SelectionChanged routed event is raised for each
 * selection applied. A left-button press records the item under the pointer, captures the mouse
 * and checks the pointer on every rendered frame. Moving past MovementThreshold on either axis
 * turns the press into a drag. On release, a click selects its item, or closes the pop-up if it
 * hits the item that is already selected. The wheel steps the index only while IsPopUpOpen is
 * true.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class DirectManipulationSpinnerListSelector : ItemsControl
    {
        #region Dependency Properties

        /// <summary>
        /// DependencyProperty for getting or setting the IsPopUpOpen property.
        /// </summary>
        public static readonly DependencyProperty IsPopUpOpenProperty =
            DependencyProperty.Register(
            "IsPopUpOpen",
            typeof(bool),
            typeof(DirectManipulationSpinnerListSelector),
            new FrameworkPropertyMetadata(
                false));

        /// <summary>
        /// DependencyProperty for getting or setting the ScrollMode property.
        /// </summary>
        public static readonly DependencyProperty ScrollModeProperty =
            DependencyProperty.Register(
            "ScrollMode",
            typeof(ScrollModes),
            typeof(DirectManipulationSpinnerListSelector));

        /// <summary>
        /// DependencyProperty for getting or setting the MovementThreshold property.
        /// </summary>
        public static readonly DependencyProperty MovementThresholdProperty =
            DependencyProperty.Register(
            "MovementThreshold",
            typeof(Double),
            typeof(DirectManipulationSpinnerListSelector),
            new FrameworkPropertyMetadata(
                2.0));

        /// <summary>
        /// DependencyProperty for getting or setting the SelectedItem property.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(
            "SelectedItem",
            typeof(object),
            typeof(DirectManipulationSpinnerListSelector));

        /// <summary>
        /// DependencyProperty for getting or setting the SelectedIndex property.
        /// </summary>
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(
            "SelectedIndex",
            typeof(int),
            typeof(DirectManipulationSpinnerListSelector),
            new FrameworkPropertyMetadata(
                -1,
                new PropertyChangedCallback(OnSelectedIndexChanged)));

        #endregion

        #region Public Properties

        /// <summary>
        /// Sets or Gets whether to show or hide the PopUp if or if not it contains the PopUp.
        /// </summary>
        public bool IsPopUpOpen
        {
            get { return (bool)GetValue(IsPopUpOpenProperty); }
            set { SetValue(IsPopUpOpenProperty, value); }
        }

        /// <summary>
        /// Sets or Gets the scroll mode of the Spinner.
        /// </summary>
        public ScrollModes ScrollMode
        {
            // ScrollModeProperty is registered without a default, so until it is set this returns
            // the enum's zero value, Finite.
            get { return (ScrollModes)GetValue(ScrollModeProperty); }
            set { SetValue(ScrollModeProperty, value); }
        }

        /// <summary>
        /// Sets or gets the movement threshold before canceling the SelectedItem.
        /// </summary>
        public double MovementThreshold
        {
            // Compared separately on each axis with the pointer's offset from the press point, in
            // device-independent units; the default is 2.0.
            get { return (double)GetValue(MovementThresholdProperty); }
            set { SetValue(MovementThresholdProperty, value); }
        }

        /// <summary>
        /// Sets or Gets the selected Item.
        /// </summary>
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// Sets or gets the currently selected item.
        /// </summary>
        public int SelectedIndex
        {
            // The default is -1, meaning nothing is selected. Each change runs
            // OnSelectedIndexChanged, which reapplies the selection to the containers.
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        /// <summary>
        /// Pointer position, relative to this control, at the last left-button press.
        /// </summary>
        private Point _startPosition;
        /// <summary>
        /// Set by the per-frame handler once the pointer goes past MovementThreshold; while it is
        /// true, the release selects nothing.
        /// </summary>
        private bool _moved;
        /// <summary>
        /// Item resolved under the pointer at press time, or null if none was found; used by the
        /// release handler.
        /// </summary>
        private object _potentialSelectedItem;
        /// <summary>
        /// True until the first left-button release. While it is true, clicking the
        /// already-selected item does not close the pop-up.
        /// </summary>
        private bool _first = true;
        /// <summary>
        /// Kept as one delegate so the press handler adds the same instance that the release
        /// handler removes.
        /// </summary>
        private EventHandler CompositionTarget_RenderingHandler;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the DirectManipulationSpinnerListSelector class.
        /// </summary>
        public DirectManipulationSpinnerListSelector()
        {
            this.PreviewMouseLeftButtonDown += DirectManipulationListSelector_MouseLeftButtonDown;
            this.PreviewMouseLeftButtonUp += DirectManipulationListSelector_MouseLeftButtonUp;
            this.MouseWheel += DirectManipulationListSelector_MouseWheel;
            this.CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);

            // Selection is applied again on Loaded, when containers may exist that were missing
            // when SelectedIndex was first set.
            this.Loaded += DirectManipulationSpinnerListSelector_Loaded;
        }

        #endregion

        #region Event Handlers

        private void DirectManipulationSpinnerListSelector_Loaded(object sender, RoutedEventArgs e)
        {
            SetSelectedIndex();
        }

        private void DirectManipulationListSelector_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            // Wheel input is ignored while the pop-up is closed. Delta > 0 moves to a lower index
            // and Delta < 0 to a higher one.
            if (IsPopUpOpen)
            {
                switch (ScrollMode)
                {
                    case ScrollModes.Finite:
                        // Finite mode stops at the ends: at index 0 an upward notch does nothing,
                        // and at the last index a downward notch does nothing.
                        if (e.Delta > 0 && SelectedIndex > 0)
                        {
                            SelectedIndex--;
                        }
                        else if (e.Delta < 0 && SelectedIndex < Items.Count - 1)
                        {
                            SelectedIndex++;
                        }
                        break;
                    // Example with 5 items: up at index 0 goes to 4, and down at index 4 goes to
                    // 0. With SelectedIndex -1, Delta > 0 matches no branch.
                    case ScrollModes.Infinite:
                        if (e.Delta > 0 && SelectedIndex > 0) 
                        {
                            SelectedIndex--;
                        }
                        else if (e.Delta > 0 && SelectedIndex == 0) 
                        {
                            // Roll over.
                            SelectedIndex = Items.Count - 1;
                        } 
                        else if (e.Delta < 0 && SelectedIndex < Items.Count - 1) 
                        {
                            SelectedIndex++;
                        }
                        else if (e.Delta < 0 && SelectedIndex == Items.Count - 1) 
                        {
                            // Roll over.
                            SelectedIndex = 0;
                        }
                        break;
                }
            }
        }

        private void DirectManipulationListSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The clicked item is found in one of three ways. The source may itself be a
            // ListBoxItem item. The source may be a data item with a generated container.
            // Otherwise the hit element's templated parent is checked.
            if (IsItemItsOwnContainerOverride(e.Source))
            {
                _potentialSelectedItem = e.Source;
            }
            else
            {
                DependencyObject target = ItemContainerGenerator.ContainerFromItem(e.Source);

                // The exact type comparison does not match subclasses of ListBoxItem.
                if (target != null && target.GetType() == typeof(ListBoxItem))
                {
                    _potentialSelectedItem = ((ListBoxItem)target).Content;
                }
                else
                {
                    // Falls back to the element that was actually hit. Its TemplatedParent is the
                    // presenter or container whose template produced it.
                    target = ((FrameworkElement)e.OriginalSource).TemplatedParent;

                    if (target != null && target.GetType() == typeof(ContentPresenter))
                    {
                        _potentialSelectedItem = ((ContentPresenter)target).Content;
                    }
                    else if (target != null && target.GetType() == typeof(ListBoxItem))
                    {
                        _potentialSelectedItem = ((ListBoxItem)target).Content;
                    }
                    else
                    {
                        _potentialSelectedItem = null;
                    }
                }
            }

            // Taken relative to this control, so the per-frame comparison uses the same frame of
            // reference.
            _startPosition = Mouse.GetPosition(this);

            // Each press starts as a click; only frames rendered while the button is held can turn
            // it into a drag.
            _moved = false;

            // The mouse is captured so a release outside the control still comes here and removes
            // the Rendering handler.
            this.CaptureMouse();
            // Subscribed only between press and release, so the pointer is polled once per
            // rendered frame during a press.
            CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
        }

        private void DirectManipulationListSelector_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Example with a threshold of 2: a press at (10,10) and a release at (11,11) is a
            // click. If any frame sees (13,10), the X offset is 3, so it is a drag and nothing is
            // selected.
            if (!_moved && _potentialSelectedItem != null)
            {
                // IndexOf gives -1 for an object not in Items. That normally changes nothing, but
                // if SelectedIndex is also -1 after the first release, the equality test closes
                // the pop-up.
                int newIndex = Items.IndexOf(_potentialSelectedItem);
                if (SelectedIndex == newIndex && !_first)
                {
                    IsPopUpOpen = false;
                }
                else if (newIndex >= 0)
                {
                    SelectedIndex = newIndex;
                }
            }

            // Cleared on every release, including drags and misses, so only the very first release
            // is exempt from closing.
            if (_first)
            {
                _first = false;
            }

            // Removing the frame handler ends drag tracking for this press before capture is
            // released.
            CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
            this.ReleaseMouseCapture();
        }

        #endregion

        #region Protected Methods

        /// <summary>
        /// Each plain item gets a ListBoxItem, which is the container type the press handler and
        /// SetSelectedIndex look for.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ListBoxItem();
        }

        /// <summary>
        /// Items that are already ListBoxItems serve as their own containers. The press handler
        /// also uses this test on the event source.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return (item is ListBoxItem);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Runs once per rendered frame while the button is held. Once _moved is true, it stays
        /// true until the next press.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            Point p = Mouse.GetPosition(this);
            // The sign doesn't matter because only absolute values are compared on each axis; a
            // diagonal move of 1.5 on both axes stays under a threshold of 2.
            Vector delta = this._startPosition - p;

            if (Math.Abs(delta.X) > this.MovementThreshold || Math.Abs(delta.Y) > this.MovementThreshold)
            {
                this._moved = true;
            }
        }

        /// <summary>
        /// Pushes SelectedIndex into the containers' IsSelected state and into SelectedItem, and
        /// raises SelectionChanged for the item chosen.
        /// </summary>
        private void SetSelectedIndex()
        {
            // Select the item. Plain data items, or no selection yet, wait for the containers.
            if (SelectedIndex >= 0 && SelectedIndex < Items.Count &&
                Items[SelectedIndex] is ListBoxItem &&
                this.ItemContainerGenerator.Status == GeneratorStatus.NotStarted)
            {
                // Direct path: the items are ListBoxItems themselves and the generator hasn't
                // started yet, so the item at the index is marked selected directly and no other
                // item is touched.
                ListBoxItem item = Items[SelectedIndex] as ListBoxItem;

                item.IsSelected = true;
                SelectedItem = item.Content;

                // Fire SelectionChanged event
                ItemSelectedEventArgs newEvent = new ItemSelectedEventArgs(SelectionChangedEvent, item);

                // Here the ListBoxItem itself is passed to the event args, while the loop below
                // passes its Content.
                newEvent.Source = this;
                this.RaiseEvent(newEvent);
            }
            else
            {
                // Containers not yet generated come back null and are skipped, so their item is
                // selected only when this runs again, for example on Loaded. An index out of
                // range, including -1, deselects every generated container.
                for (int i = 0; i < Items.Count; i++)
                {
                    ListBoxItem item = this.ItemContainerGenerator.ContainerFromIndex(i) as ListBoxItem;
                    if (item != null)
                    {
                        // Select the item
                        if (i == SelectedIndex)
                        {
                            item.IsSelected = true;
                            SelectedItem = item.Content;

                            // Fire SelectionChanged event
                            ItemSelectedEventArgs newEvent = new ItemSelectedEventArgs(SelectionChangedEvent, SelectedItem);

                            newEvent.Source = this;
                            this.RaiseEvent(newEvent);
                        }
                        // Deselect all the other items
                        else if (item.IsSelected)
                        {
                            item.IsSelected = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs on each actual change of SelectedIndex, whether from the wheel, a click or code;
        /// setting the same value again does not invoke it.
        /// </summary>
        private static void OnSelectedIndexChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            DirectManipulationSpinnerListSelector listSelector = (DirectManipulationSpinnerListSelector)d;

            listSelector.SetSelectedIndex();
        }

        #endregion

        #region Selection Changed Events

        /// <summary>
        /// Bubbles, so ancestors can handle selections made in this control.
        /// </summary>
        public static readonly RoutedEvent SelectionChangedEvent =
            EventManager.RegisterRoutedEvent(
            "SelectionChanged",
            RoutingStrategy.Bubble,
            typeof(SelectionChangedEventHandler),
            typeof(DirectManipulationSpinnerListSelector));

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        /// <summary>
        /// This nested delegate is the type that the registration and the event above resolve to,
        /// so handlers take ItemSelectedEventArgs and not WPF's SelectionChangedEventArgs.
        /// </summary>
        public delegate void SelectionChangedEventHandler(object sender, ItemSelectedEventArgs e);

        /// <summary>
        /// Finite stops the wheel at the first and last items; Infinite wraps around.
        /// </summary>
        public enum ScrollModes
        {
            Finite,
            Infinite,
        }

        #endregion
    }
}
