using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using IXVEVO.PelnoRex.InfoviewWindow;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Xml.Linq;
using System.ComponentModel;

namespace IXVEVO.PelnoRex.Zalrilix
{ 
    /// <summary>
    /// Represents a panel that lays out its contents in a cirlce-spiral fashion.
    /// </summary>
    public class FanView : Panel, INotifyPropertyChanged
    {
        #region attached properties -----------------------------------------------------------------


        #region ChildLocation

        /// <summary>
        /// AffectsParentArrange makes every location change re-arrange the FanView, which is how
        /// per-frame movement becomes visible.
        /// </summary>
        static readonly DependencyProperty ChildLocationProperty =
            DependencyProperty.RegisterAttached("ChildLocation", typeof(Point), typeof(FanView),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsParentArrange));

        #endregion

        #region ChildAngle

        /// <summary>
        /// Current angle in radians along the circle. UpdateElement eases it toward
        /// ChildTargetAngle.
        /// </summary>
        static readonly DependencyProperty ChildAngleProperty =
            DependencyProperty.RegisterAttached("ChildAngle", typeof(double), typeof(FanView));

        #endregion

        #region ChildTargetAngle

        static readonly DependencyProperty ChildTargetAngleProperty =
            DependencyProperty.RegisterAttached("ChildTargetAngle", typeof(double), typeof(FanView));

        #endregion

        #region ChildRotation

        /// <summary>
        /// Rotation in degrees, applied by ArrangeOverride as a RotateTransform.
        /// </summary>
        static readonly DependencyProperty ChildRotationProperty =
            DependencyProperty.RegisterAttached("ChildRotation", typeof(double), typeof(FanView));


        #endregion

        #endregion

        #region dependency properties ------------------------------------------------------------


        #region IsImmediateArrange

        /// <summary>
        /// Gets or sets a value indicating whether the items should appear in their 
        /// corresponding positions or with a transition from their current position.
        /// </summary>
        public static readonly DependencyProperty IsImmediateArrangeProperty =
        DependencyProperty.Register("IsImmediateArrange", typeof(bool), typeof(FanView),
            new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether the items should appear in their 
        /// corresponding positions or with a transition from their current position.
        /// </summary>
        /// <value>
        /// <c>true</c> if the items should appear immediately in their positions; 
        /// otherwise, <c>false</c>.
        /// </value>
        public bool IsImmediateArrange
        {
            get { return (bool)GetValue(IsImmediateArrangeProperty); }
            set { SetValue(IsImmediateArrangeProperty, value); }
        }

        #endregion

        #region CenterItemIndex

        /// <summary>
        /// Gets or sets the center item index.
        /// </summary>
        public static readonly DependencyProperty CenterItemIndexProperty =
        DependencyProperty.Register("CenterItemIndex", typeof(int), typeof(FanView),
            new FrameworkPropertyMetadata(1));

        /// <summary>
        /// Gets the index of the currently selected and centered element on the FanView.
        /// </summary>
        /// <value>The index of the center item.</value>
        public int CenterItemIndex
        {
            // 1-based. SetCenterItemIndex keeps it within 1..ListSize.
            get { return (int)GetValue(CenterItemIndexProperty); }
            set { SetValue(CenterItemIndexProperty, value); }
        }

        #endregion

        #region ListSize

        /// <summary>
        /// Gets or sets the list size.
        /// </summary>
        public static readonly DependencyProperty ListSizeProperty =
        DependencyProperty.Register("ListSize", typeof(int), typeof(FanView),
            new FrameworkPropertyMetadata(0,new PropertyChangedCallback(OnListSizeChanged)));

        /// <summary>
        /// Returns or sets the total number of indices available to the FanView as a whole.
        /// </summary>
        /// <value>The total size of the list.</value>
        public int ListSize
        {
            get { return (int)GetValue(ListSizeProperty); }
            set { SetValue(ListSizeProperty, value); }
        }

        static void OnListSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FanView fv = d as FanView;

            if (fv != null)
            {
                // Surplus items are removed when the new list size is below 20
                // and smaller than the current number of items.
                if (((int)e.NewValue < 20)
                    && (fv.InternalChildren.Count > (int)e.NewValue))
                {
                    int removeCount = fv.InternalChildren.Count - (int)e.NewValue;

                    // Removes slots from the front, highest index first, so the remaining indices
                    // stay valid. A new size of 20 or more never removes slots, even when there
                    // are more slots than entries.
                    for (int i = removeCount - 1; i >= 0; i--)
                    {
                        fv.InternalChildren.RemoveAt(i);
                    }
                }
                // If the new list size is greater then the current number of items,
                // up to 20 new items are added
                else if ((int)e.NewValue > fv.InternalChildren.Count)
                {
                    // At most 20 slots are added per change.
                    int addCount = Math.Min((int)e.NewValue - fv.InternalChildren.Count, 20);

                    for (int i = 0; i < addCount; i++)
                    {
                        FanViewItem toAdd = new FanViewItem();
                        fv.InternalChildren.Add(toAdd);
                    }
                }

                // Clears the content of all items so that it is requested again.

                foreach (FanViewItem item in fv.InternalChildren)
                {
                    item.Content = null;
                }

                if (fv.InternalChildren.Count > 0)
                {
                    // Both are set to the middle slot, so SetCenterItemIndex gives (0 + ListSize)
                    // % ListSize + 1 = 1, the first entry.
                    fv._virtualCenterItem
                        = fv._centerItem
                        = fv.InternalChildren.Count / 2;

                    fv.SetCenterItemIndex();
                }
            }
        }

        #endregion

        #region CenterAngle

        /// <summary>
        /// Gets or sets the center angle.
        /// </summary>
        public static readonly DependencyProperty CenterAngleProperty
            = DependencyProperty.Register("CenterAngle", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata(-Math.PI * 0.5, FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the center angle.
        /// </summary>
        /// <value>The center angle.</value>
        public double CenterAngle
        {
            get { return (double)GetValue(CenterAngleProperty); }
            set { SetValue(CenterAngleProperty, value); }
        }

        #endregion

        #region DraggingInertia

        /// <summary>
        /// Gets or sets the dragging inertia.
        /// </summary>
        public static readonly DependencyProperty DraggingInertiaProperty
            = DependencyProperty.Register("DraggingInertia", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata(0.25));

        /// <summary>
        /// High value, stronger dragging movement, low dragging movement
        /// 0.0 < x < 1.0
        /// Gets or sets the dragging inertia.
        /// </summary>
        /// <value>The dragging inertia.</value>
        public double DraggingInertia
        {
            get { return (double)GetValue(DraggingInertiaProperty); }
            set { SetValue(DraggingInertiaProperty, value); }
        }

        #endregion

        #region Inertia

        /// <summary>
        /// Gets or sets the inertia.
        /// </summary>
        public static readonly DependencyProperty InertiaProperty
            = DependencyProperty.Register("Inertia", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata(0.09));

        /// <summary>
        /// Low friction on the movement, carries further.
        /// High friction, shortens the spin, stops alot faster.
        /// Gets or sets the inertia.
        /// </summary>
        /// <value>The inertia or friction of the spinning wheel.</value>
        public double Inertia
        {
            get { return (double)GetValue(InertiaProperty); }
            set { SetValue(InertiaProperty, value); }
        }

        #endregion

        #region ChildSize

        /// <summary>
        /// Gets or sets the size of the child.
        /// </summary>
        public static readonly DependencyProperty ChildSizeProperty =
            DependencyProperty.Register("ChildSize", typeof(Size), typeof(FanView),
            new FrameworkPropertyMetadata(new Size(200, 200), FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the size of the Loaded element on the FanView element.
        /// </summary>
        /// <value>The size of the child.</value>
        public Size ChildSize
        {
            get { return (Size)GetValue(ChildSizeProperty); }
            set { SetValue(ChildSizeProperty, value); }
        }

        #endregion

        #region MaximumItemRotation

        /// <summary>
        /// Gets or sets the maximum item rotation.
        /// </summary>
        public static readonly DependencyProperty MaximumItemRotationProperty =
        DependencyProperty.Register("MaximumItemRotation", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata(13.0,
                FrameworkPropertyMetadataOptions.AffectsMeasure,
                OnMaximumItemRotationChanged));

        /// <summary>
        /// Gets or sets the maximum rotation, in degrees, applied to the elements that
        /// are not at the center.
        /// </summary>
        /// <value>The maximum item rotation.</value>
        public double MaximumItemRotation
        {
            get { return (double)GetValue(MaximumItemRotationProperty); }
            set { SetValue(MaximumItemRotationProperty, value); }
        }

        static void OnMaximumItemRotationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FanView fv = d as FanView;

            // Values above 20 are written back as 20, which re-enters this callback once and stops
            // there. Smaller and negative values pass unchanged.
            if (fv != null)
                fv.SetValue(MaximumItemRotationProperty, Math.Min((double)e.NewValue, 20));
        }

        #endregion

        #region SpeedModifier

        /// <summary>
        /// Gets or sets the speed modifier.
        /// </summary>
        public static readonly DependencyProperty SpeedModifierProperty =
        DependencyProperty.Register("SpeedModifier", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata((double)5000));

        /// <summary>
        /// Gets or sets the speed modifier.
        /// Represents how much speed is transferred to FanView elements 
        /// when this one is being dragged.
        /// </summary>
        /// <value>The slide speed modifier.</value>
        public double SpeedModifier
        {
            get { return (double)GetValue(SpeedModifierProperty); }
            set { SetValue(SpeedModifierProperty, value); }
        }

        #endregion

        #region ItemSpacing

        /// <summary>
        /// Gets or sets the item spacing.
        /// </summary>
        public static readonly DependencyProperty ItemSpacingProperty =
        DependencyProperty.Register("ItemSpacing", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata(0.054105206811824215, 
                FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The angular difference between any two elements, in radians.
        /// </summary>
        public double ItemSpacing
        {
            get { return (double)GetValue(ItemSpacingProperty); }
            set { SetValue(ItemSpacingProperty, value); }
        }

        #endregion

        #region ItemSlideSpacing

        /// <summary>
        /// Gets or sets the item slide spacing.
        /// </summary>
        public static readonly DependencyProperty ItemSlideSpacingProperty =
        DependencyProperty.Register("ItemSlideSpacing", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata((double)0.075,
                FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// The offset applied to the FanItemView elements from side to side, as a fraction of the panel width.
        /// </summary>
        public double ItemSlideSpacing
        {
            get { return (double)GetValue(ItemSlideSpacingProperty); }
            set { SetValue(ItemSlideSpacingProperty, value); }
        }

        #endregion

        #region RadiusModifier

        /// <summary>
        /// Gets or sets the radius modifier.
        /// </summary>
        public static readonly DependencyProperty RadiusModifierProperty
            = DependencyProperty.Register("RadiusModifier", typeof(double), typeof(FanView),
            new FrameworkPropertyMetadata(2.75,
                                            FrameworkPropertyMetadataOptions.AffectsMeasure));

        /// <summary>
        /// Gets or sets the radius size of the cirlce as a scale of the width of the FanView.
        /// 0.0 < x < infinity.
        /// Small, FanItemViews will be closer together
        /// Large, FanItemViews will be further apart
        /// Gets or sets the radius modifier.
        /// </summary>
        /// <value>The radius modifier.</value>
        public double RadiusModifier
        {
            get { return (double)GetValue(RadiusModifierProperty); }
            set { SetValue(RadiusModifierProperty, value); }
        }

        #endregion

        #endregion

        #region events --------------------------------------------------------------------------

        #region ContentRequest 

        /// <summary>
        /// Represents the method that will handle a ContentRequest event of a FanView.
        /// </summary>
        public delegate void ContentRequestEventHandler(object sender, ContentRequestRoutedEventArgs e);

        /// <summary>
        /// The callback used to request items for the FanView to load into its repository.
        /// </summary>
        public static readonly RoutedEvent ContentRequestEvent =
            EventManager.RegisterRoutedEvent("ContentRequest", RoutingStrategy.Direct,
                typeof(ContentRequestEventHandler), typeof(FanView));

        /// <summary>
        /// Occurs when the FanView requests a new item to be loaded into its repository.
        /// </summary>
        public event ContentRequestEventHandler ContentRequest
        {
            add { AddHandler(ContentRequestEvent, value); }
            remove { RemoveHandler(ContentRequestEvent, value); }
        }

        #endregion

        #region FanItemSelected

        /// <summary>
        /// Represents the method that will handle a FanItemSelected event of a FanView.
        /// </summary>
        public delegate void FanItemSelectedEventHandler(object sender, FanItemSelectedRoutedEventArgs e);

        /// <summary>
        /// The callback used to declare when a new element on the FanView has become
        /// the center item and is currently selected by the FanView.
        /// </summary>
        public static readonly RoutedEvent FanItemSelectedEvent =
            EventManager.RegisterRoutedEvent("FanItemSelectedRequest", RoutingStrategy.Direct,
                typeof(FanItemSelectedEventHandler), typeof(FanView));

        /// <summary>
        /// Occurs when the center item on the FanView changes and a new item is selected.
        /// </summary>
        public event FanItemSelectedEventHandler FanItemSelected
        {
            add { AddHandler(FanItemSelectedEvent, value); }
            remove { RemoveHandler(FanItemSelectedEvent, value); }
        }

        #endregion

        #region CenterItemChanged

        /// <summary>
        /// Represents the method that will handle a CenterItemChanged event of a FanView.
        /// </summary>
        public delegate void CenterItemChangedEventHandler(object sender, CenterItemChangedRoutedEventArgs e);

        /// <summary>
        /// The callback event used when the index of the center item changes.
        /// </summary>
        public static readonly RoutedEvent CenterItemChangedEvent =
            EventManager.RegisterRoutedEvent("CenterItemChanged", RoutingStrategy.Direct,
                typeof(CenterItemChangedEventHandler), typeof(FanView));

        /// <summary>
        /// Occurs when the index of the center item changes.
        /// </summary>
        public event CenterItemChangedEventHandler CenterItemChanged
        {
            add { AddHandler(CenterItemChangedEvent, value); }
            remove { RemoveHandler(CenterItemChangedEvent, value); }
        }

        #endregion

        #region BeginRotating
        /// <summary>
        /// The callback event used when the FanView begins spinning.
        /// </summary>
        public static readonly RoutedEvent BeginRotatingEvent =
            EventManager.RegisterRoutedEvent("BeginRotating", RoutingStrategy.Direct,
                typeof(RoutedEventHandler), typeof(FanView));

        /// <summary>
        /// Occurs when the FanView begins spinning.
        /// </summary>
        public event RoutedEventHandler BeginRotating
        {
            add { AddHandler(BeginRotatingEvent, value); }
            remove { RemoveHandler(BeginRotatingEvent, value); }
        }

        #endregion

        #region FinishRotating
        /// <summary>
        /// The callback event used when the FanView finishes spinning.
        /// </summary>
        public static readonly RoutedEvent FinishRotatingEvent =
            EventManager.RegisterRoutedEvent("FinishRotating", RoutingStrategy.Direct,
                typeof(RoutedEventHandler), typeof(FanView));

        /// <summary>
        /// Occurs when the FanView finishes spinning.
        /// </summary>
        public event RoutedEventHandler FinishRotating
        {
            add { AddHandler(FinishRotatingEvent, value); }
            remove { RemoveHandler(FinishRotatingEvent, value); }
        }

        #endregion

        #region PropertyChanged

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        #endregion

        #region Static Methods ------------------------------------------------------------------


        public static void SetChildLocation(UIElement element, Point point)
        {
            element.SetValue(ChildLocationProperty, point);
        }

        public static Point GetChildLocation(UIElement element)
        {
            return (Point)element.GetValue(ChildLocationProperty);
        }


        public static void SetChildAngle(UIElement element, double ang)
        {
            element.SetValue(ChildAngleProperty, ang);
        }

        public static double GetChildAngle(UIElement element)
        {
            return (double)element.GetValue(ChildAngleProperty);
        }


        public static void SetChildTargetAngle(UIElement element, double ang)
        {
            element.SetValue(ChildTargetAngleProperty, ang);
        }

        public static double GetChildTargetAngle(UIElement element)
        {
            return (double)element.GetValue(ChildTargetAngleProperty);
        }


        public static void SetChildRotation(UIElement element, double rot)
        {
            element.SetValue(ChildRotationProperty, rot);
        }

        public static double GetChildRotation(UIElement element)
        {
            return (double)element.GetValue(ChildRotationProperty);
        }



        #endregion

        #region fields --------------------------------------------------

        readonly EventHandler CompositionTarget_RenderingHandler;

        Point _lastPosition;

        int _centerItem;

        double _itemMinAngle;
        double _itemMaxAngle;

        double _totalItemSpread;

        double _radiusX;
        double _radiusY;

        double _centerX;
        double _centerY;

        double _currentInertia;
        double _speed = 0;
        double _afterReleaseSpeedCoeffecient = 5;

        int _virtualCenterItem;
        bool _mouseMoved = false;
        bool _mouseDown = false;
        bool _handlerAssigned = false;

        int _childCounter = 0;
        double _itemMargin = 100;
        bool _isCentering = false;

        protected DoubleAnimation _fadeIn = new DoubleAnimation(0,1, new Duration(TimeSpan.FromMilliseconds(150)));
        FrameworkElement _animatedElement;
        #endregion

        #region .ctor -----------------------------------------------

        public FanView()
        {
            this.Background = Brushes.Transparent;

            CompositionTarget_RenderingHandler = new EventHandler(CompositionTarget_Rendering);

            Loaded += FanView_Loaded;
            SizeChanged += FanView_SizeChanged;

            _fadeIn.Completed += fadeIn_Completed;
            MouseMove += FanView_MouseMove;
            MouseDown += FanView_MouseDown;
            MouseUp += FanView_MouseUp;
            MouseLeave += FanView_MouseLeave;

        }

        private void fadeIn_Completed(object sender, EventArgs e)
        {
            // Removing the animation lets Opacity fall back to its non-animated value.
            _animatedElement.BeginAnimation(FanView.OpacityProperty, null);
        }

        #endregion
        #region events ----------------------------------------------

        void FanView_Loaded(object sender, RoutedEventArgs e)
        {
            _currentInertia = Inertia;
        }

        void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            UpdateElement();
        }

        void FanView_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                //speed
                if (ListSize > 0)
                    AddRenderHandler();

                // Selection of the centre slot is dropped only once the drag has built up speed,
                // so a press without movement can still count as a tap. An empty fan has no slot
                // to deselect.
                if (!_mouseMoved && Math.Abs(_speed) > 0.0001)
                {
                    _mouseMoved = true;
                    if (InternalChildren.Count > _centerItem)
                        (InternalChildren[_centerItem] as FanViewItem).IsSelected = false;
                }

                // Horizontal pixels become radians: 50 px with SpeedModifier 5000 is 0.01 rad.
                // _speed takes the opposite sign to the change in target angles, and the flick
                // code relies on that.
                _speed -= (e.GetPosition(this).X - _lastPosition.X) / SpeedModifier;

                double childAngle;

                foreach (var uiElement in base.InternalChildren)
                {
                    var child = (FanViewItem)uiElement;
                    childAngle = (double)child.ReadLocalValue(ChildTargetAngleProperty);
                    // Every target moves by the same amount, so the spacing is kept. While the
                    // button is down, UpdateElement copies targets straight to the current angles.
                    childAngle += (e.GetPosition(this).X - _lastPosition.X) / SpeedModifier;
                    child.SetValue(ChildTargetAngleProperty, childAngle);
                }

                _lastPosition = e.GetPosition(this);
            }
        }

        void FanView_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = true;

            // Below this speed the press starts a fresh gesture: dragging inertia, no movement
            // yet, zero speed.
            if (Math.Abs(_speed) < 0.005)
            {
                _currentInertia = DraggingInertia;
                _mouseMoved = false;
                _speed = 0;
            }

            _lastPosition = e.GetPosition(this);
        }

        void UpdateLayoutOnSizeChange(Size newSize)
        {
            if (InternalChildren.Count > 0)
            {
                // A size change acts as a slow drag (0.003 is under the 0.009 snap threshold)
                // followed by a release, so MouseUp snaps every target onto the grid. Passing null
                // is fine because the tap branch is not reached while _mouseMoved is true.
                _mouseMoved = true;
                _speed = 0.003;

                // This uses the same geometry as MeasureOverride. Example: width 1000 and
                // RadiusModifier 2.75 give radius 2750, and with ChildSize 200 the centre slot
                // lands at (400, 0). CenterAngle -π/2 with _centerY equal to the radius puts it at
                // the top edge.
                _radiusX = newSize.Width * RadiusModifier;
                _radiusY = _radiusX;

                _centerX = newSize.Width * 0.5 - ChildSize.Width * 0.5;
                _centerY = _radiusX;

                double cos = Math.Cos(CenterAngle);
                double sin = Math.Sin(CenterAngle);

                // The centre slot is placed at once and raised above the others. The next
                // PositionChild call for it resets its ZIndex.
                double X = cos * _radiusX + _centerX;
                double Y = sin * _radiusY + _centerY;

                (InternalChildren[_centerItem] as FrameworkElement).SetValue(ChildLocationProperty, new Point(X, Y));
                (InternalChildren[_centerItem] as FrameworkElement).SetValue(FanView.ZIndexProperty, 1000);

                FanView_MouseUp(null, null);
            }
        }

        void FanView_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateLayoutOnSizeChange(e.NewSize);
        }

        void FanView_MouseUp(object sender, MouseButtonEventArgs e)
        {
            _mouseDown = false;

            if (_mouseMoved)
            {
                _currentInertia = Inertia;

                // Slow releases, or a fan of one slot, snap in place instead of flicking.
                if (Math.Abs(_speed) < 0.009 || InternalChildren.Count == 1)
                {
                    _childCounter = 0;

                    foreach (var uiElement in InternalChildren)
                    {
                        var child = uiElement as FanViewItem;

                        if (_childCounter == _centerItem)
                        {
                            child.SetValue(ChildTargetAngleProperty, CenterAngle);
                        }
                        else
                        {
                            // Snap: targets go back onto the ItemSpacing grid around CenterAngle,
                            // dropping any partial drag offset.
                            double angle = ((_childCounter - _centerItem) * ItemSpacing) + CenterAngle;
                            child.SetValue(ChildTargetAngleProperty, angle);
                        }

                        _childCounter++;
                    }
                }
                else
                {
                    // Flick length is the release speed times 5 times 1.25 steps per slot,
                    // truncated toward zero. Example: _speed 0.02 with 21 slots gives 0.02 * 5 *
                    // 26.25 = 2.625, so the fan carries on 2 steps. This branch only runs with
                    // |_speed| of 0.009 or more.
                    int amount = (int)(_speed * _afterReleaseSpeedCoeffecient * (InternalChildren.Count * 1.25));

                    if (amount == 0)
                    {
                        // A weak flick on a small fan truncates to 0. Using the sign instead makes
                        // every flick move at least one step.
                        amount = Math.Sign(_speed);
                    }

                    // A rightward drag makes _speed negative, so diff is negative. Subtracting it
                    // raises the targets and continues the drag direction.
                    double diff = amount * ItemSpacing;

                    _childCounter = 0;

                    foreach (UIElement child in InternalChildren)
                    {
                        if (_childCounter == _centerItem)
                        {
                            child.SetValue(ChildTargetAngleProperty, CenterAngle - diff);
                        }
                        else
                        {
                            child.SetValue(ChildTargetAngleProperty, ((_childCounter - _centerItem) * ItemSpacing) + CenterAngle - diff);
                        }

                        _childCounter++;
                    }
                }
            }
            else if (!_isCentering)
            {
                try
                {
                    if (e != null)
                    {
                        if( e.Source is FanViewItem)
                        { 
                        // Tap on an item: every target shifts so the tapped item's current angle
                        // moves to CenterAngle, eased with 0.6 times DraggingInertia. _isCentering
                        // blocks further taps until a slot reaches its target.
                        _isCentering = true;
                        _currentInertia = DraggingInertia * 0.6;

                        double childAngle = (double)((FanViewItem)e.Source).ReadLocalValue(ChildAngleProperty);

                        foreach (FanViewItem child in InternalChildren)
                        {
                            double angle = (double)child.GetValue(ChildTargetAngleProperty);
                            angle -= childAngle - CenterAngle;
                            child.SetValue(ChildTargetAngleProperty, angle);
                        }

                        double shift = Math.Abs(childAngle - CenterAngle);

                        AddRenderHandler();
                        // Only a tap on the slot already within half a step of the centre counts
                        // as a selection. Other taps just bring the item to the centre.
                        if (shift < ItemSpacing * 0.5)
                        {
                            this.RaiseEvent(new FanItemSelectedRoutedEventArgs(FanView.FanItemSelectedEvent, this, CenterItemIndex, e.Source));
                        }
                        }
                    }
                }
                catch (Exception) { }
            }

            // Speed is used up here, since a flick has already been turned into target angles that
            // UpdateElement eases toward.
            _speed = 0;
        }

        void FanView_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving the panel ends the gesture like a release. With e null, no tap is handled.
            FanView_MouseUp(null, null);
        }

        /// <summary>
        /// Empties all existing FanViewItems.
        /// </summary>
        public void EmptyContent()
        {
            foreach (FanViewItem item in this.InternalChildren)
            {
                item.Content = null;
            }
        }

        /// <summary>
        /// Measures the FanView Element.
        /// </summary>
        public void RequestContent()
        {
            this.InvalidateMeasure();
        }

        #endregion
        #region private helper methods -------------------------------

        void SetCenterItemIndex()
        {
            if (ListSize > 0)
            {
                // Converts the slot offset into a 1-based list position. Adding ListSize keeps the
                // left side of % from going negative. Example: ListSize 100 and _centerItem 10
                // give 1 while _virtualCenterItem is 10. After one recycle to the front
                // (_virtualCenterItem 11) they give 100.
                CenterItemIndex = (_centerItem - _virtualCenterItem + ListSize) % ListSize + 1;

                this.RaiseEvent(new CenterItemChangedRoutedEventArgs(FanView.CenterItemChangedEvent, this, CenterItemIndex));
            }
        }

        void AddRenderHandler()
        {
            // The guard keeps a single Rendering subscription and raises BeginRotating once per
            // run.
            if (!_handlerAssigned)
            {
                _handlerAssigned = true;
                CompositionTarget.Rendering += CompositionTarget_RenderingHandler;
                RaiseEvent(new RoutedEventArgs(BeginRotatingEvent, this));
            }
        }

        void RemoveRenderHandler()
        {
            if (_handlerAssigned)
            {
                _handlerAssigned = false;
                CompositionTarget.Rendering -= CompositionTarget_RenderingHandler;
                RaiseEvent(new RoutedEventArgs(FanView.FinishRotatingEvent, this));
            }
        }

        /// <summary>
        /// Moves every element one step towards its target angle and recycles
        /// an element from one end to the other when the fan has turned far enough.
        /// </summary>
        void UpdateElement()
        {
            _childCounter = 0;
            bool? moveLastToFront = null;
            bool isSettled = true;

            if (ListSize > 0)
            {
                // One-shot: every slot jumps to its target and the flag is cleared.
                if (IsImmediateArrange)
                {
                    _speed = 0;
                    IsImmediateArrange = false;

                    foreach (FanViewItem child in InternalChildren)
                    {
                        double angle = (double)child.ReadLocalValue(ChildTargetAngleProperty);

                        PositionChild(child, angle, ref moveLastToFront);

                        child.SetValue(ChildAngleProperty, angle);
                    }
                }
                else
                {
                    foreach (FanViewItem child in InternalChildren)
                    {
                        double angle = (double)child.ReadLocalValue(ChildAngleProperty);
                        double targetAngle = (double)child.ReadLocalValue(ChildTargetAngleProperty);
                        double delta = angle - targetAngle;

                        if (Math.Abs(delta) > 0.0001)
                        {
                            isSettled = false;

                            // While pressed, slots follow the finger exactly; after release they
                            // ease.
                            if (_mouseDown)
                            {
                                angle = targetAngle;
                            }
                            else
                            {
                                // The step is capped at 0.25 rad before inertia applies. Example:
                                // a delta of 0.1 with inertia 0.09 moves 0.009 rad this frame. A
                                // delta of 2.0 counts as 0.25 and moves 0.0225.
                                if (Math.Abs(delta) > 0.25)
                                {
                                    delta = Math.Sign(delta) * 0.25;
                                }

                                angle -= delta * _currentInertia;
                            }

                            PositionChild(child, angle, ref moveLastToFront);
                        }
                        else
                        {
                            // A slot at its target ends a tap-centring, so taps are accepted
                            // again.
                            _isCentering = false;
                            angle = targetAngle;

                            // After a drag, the centre slot is marked selected once slots settle.
                            if (!_mouseDown && _mouseMoved)
                            {
                                (InternalChildren[_centerItem] as FanViewItem).IsSelected = true;
                            }
                        }

                        child.SetValue(ChildAngleProperty, angle);
                    }
                }

                // At most one slot is recycled per frame. If several children crossed an end, the
                // flag left by the last positioned child decides the direction.
                if (moveLastToFront.HasValue)
                {
                    RecycleItem(moveLastToFront.Value);
                }
            }

            if (Math.Abs(_speed) > 0.0001)
            {
                // Speed decays geometrically: with Inertia 0.09 it keeps 91% per frame, and it is
                // zeroed below 0.0001.
                _speed -= _speed * Inertia;
            }
            else
            {
                _speed = 0;
            }

            // Frame updates stop, and FinishRotating fires, only when every slot is settled and
            // nothing is pressed. With ListSize 0, isSettled stays true, so this happens on the
            // first frame.
            if (isSettled && !_mouseDown)
            {
                RemoveRenderHandler();
            }
        }

        /// <summary>
        /// Places a child at the given angle, sets its rotation, z-order and margin,
        /// and notes whether it has passed one of the ends of the fan.
        /// </summary>
        void PositionChild(FanViewItem child, double angle, ref bool? moveLastToFront)
        {
            double X = Math.Cos(angle) * _radiusX + _centerX;
            double Y = Math.Sin(angle) * _radiusY + _centerY;

            child.SetValue(ChildLocationProperty, new Point(X, Y));

            double rotAng = 0.0d;
            if (_totalItemSpread > 0)
            {
                if (angle < CenterAngle)
                {
                    // Rotation is the distance from the centre divided by the spread to the
                    // outermost slot, then scaled to degrees below. Example: with 21 slots the
                    // spread is 10 steps, so an item 5 steps left gets -0.5 * 13 = -6.5 degrees.
                    rotAng = -(Math.Abs(CenterAngle - angle) / _totalItemSpread);
                }
                else if (angle > CenterAngle)
                {
                    rotAng = (Math.Abs(CenterAngle - angle) / _totalItemSpread);
                }
            }

            child.SetValue(ChildRotationProperty, rotAng * MaximumItemRotation);

            if (InternalChildren.Count > 1)
            {
                // Both branches put the recycle point half a step beyond the outermost resting
                // slot. With 21 slots (centre 10) the last one rests at +10 spacings and trips
                // past +10.5. With 20 slots (centre 10) the last rests at +9, _itemMaxAngle is
                // +10, and the +0.5 form trips past +9.5.
                double upperEdge = (InternalChildren.Count % 2 == 0)
                    ? angle + ItemSpacing * 0.5
                    : angle - ItemSpacing * 0.5;

                if (upperEdge > _itemMaxAngle)
                {
                    // The last child has passed the upper end, so RecycleItem moves it to the
                    // front.
                    moveLastToFront = true;
                }
                else if (angle + ItemSpacing * 0.5 < _itemMinAngle)
                {
                    // The first child is more than half a step below the lowest resting slot, for
                    // either parity, so it moves to the back.
                    moveLastToFront = false;
                }
            }

            if (_childCounter == _centerItem)
            {
                child.SetValue(Panel.ZIndexProperty, _childCounter);

                // The centre slot's side offset grows with its distance from CenterAngle and
                // reaches the full _itemMargin half a step out, which matches its neighbours.
                // Example: a quarter step out gives _itemMargin / 2.
                double margin = _itemMargin * (Math.Abs(angle - CenterAngle) / (ItemSpacing * 0.5));

                if (angle < CenterAngle)
                {
                    child.Margin = new Thickness(-margin, 0, margin, 0);
                }
                else if (angle > CenterAngle)
                {
                    child.Margin = new Thickness(margin, 0, -margin, 0);
                }
                else
                {
                    child.Margin = new Thickness(0, 0, 0, 0);
                }
            }
            else if (_childCounter < _centerItem)
            {
                // Z-order rises toward the centre from both ends, so the centre slot is on top.
                // With 21 slots, left slots get 0..9, the centre gets 10 and right slots get 9..0.
                child.SetValue(Panel.ZIndexProperty, _childCounter);
                // Side slots are pushed _itemMargin away from the centre: left slots to the left,
                // right slots to the right. Example: width 1000 and ItemSlideSpacing 0.075 give 75
                // px.
                child.Margin = new Thickness(-_itemMargin, 0, _itemMargin, 0);
            }
            else
            {
                child.SetValue(Panel.ZIndexProperty, (InternalChildren.Count - 1 - _childCounter));
                child.Margin = new Thickness(_itemMargin, 0, -_itemMargin, 0);
            }

            _childCounter++;
        }

        /// <summary>
        /// Moves the element at one end of the fan to the other end and shifts
        /// the virtual center item accordingly.
        /// </summary>
        void RecycleItem(bool moveLastToFront)
        {
            int count = InternalChildren.Count;
            int edgeIndex = moveLastToFront ? 0 : count - 1;
            int neighbourIndex = moveLastToFront ? 1 : count - 2;

            double edgeAngle = (double)InternalChildren[edgeIndex].ReadLocalValue(ChildAngleProperty);
            double neighbourAngle = (double)InternalChildren[neighbourIndex].ReadLocalValue(ChildAngleProperty);
            // The moved slot goes one step beyond the current edge by repeating the
            // edge-to-neighbour gap, for both its angle and its target. It therefore keeps the
            // others' spacing even in mid-motion. Example: an edge at -0.60 with a neighbour at
            // -0.55 gives -0.65.
            double newAngle = edgeAngle + (edgeAngle - neighbourAngle);

            double X = Math.Cos(newAngle) * _radiusX + _centerX;
            double Y = Math.Sin(newAngle) * _radiusY + _centerY;

            double edgeTarget = (double)InternalChildren[edgeIndex].ReadLocalValue(ChildTargetAngleProperty);
            double neighbourTarget = (double)InternalChildren[neighbourIndex].ReadLocalValue(ChildTargetAngleProperty);

            FanViewItem item = InternalChildren[moveLastToFront ? count - 1 : 0] as FanViewItem;
            // Clearing Content makes HasContent false, so MeasureOverride raises ContentRequest
            // for the slot's new list position.
            item.Content = null;
            InternalChildren.Remove(item);

            // One and a half times the maximum (19.5 degrees with the default 13) is steeper than
            // any resting edge slot gets. The next PositionChild call for this slot replaces it.
            double rotation = MaximumItemRotation + MaximumItemRotation * 0.5;

            item.SetValue(ChildAngleProperty, newAngle);
            item.SetValue(ChildTargetAngleProperty, edgeTarget + (edgeTarget - neighbourTarget));

            if (moveLastToFront)
            {
                item.SetValue(ChildRotationProperty, -rotation);
                item.SetValue(ChildLocationProperty, new Point(X, Y));
                item.Margin = new Thickness(-_itemMargin, 0, _itemMargin, 0);
                InternalChildren.Insert(0, item);
            }
            else
            {
                item.SetValue(ChildRotationProperty, rotation);
                item.SetValue(ChildLocationProperty, new Point(X, Y));
                item.Margin = new Thickness(_itemMargin, 0, -_itemMargin, 0);
                InternalChildren.Add(item);
            }

            // Only small fans fade recycled slots in. _animatedElement holds just the latest item,
            // so fadeIn_Completed clears the animation on that one.
            if (InternalChildren.Count < 7)
            {
                _animatedElement = item;
                item.BeginAnimation(UIElement.OpacityProperty, _fadeIn);
            }

            if (moveLastToFront)
            {
                // A slot moved to the front shows the entry before the old first one. The virtual
                // centre therefore moves up and CenterItemIndex drops by one, with wraparound. The
                // back case mirrors this.
                _virtualCenterItem++;
                if (_virtualCenterItem > ListSize - 1)
                {
                    // Wrapping keeps _virtualCenterItem within 0..ListSize-1, so the position
                    // formulas stay in range.
                    _virtualCenterItem = 0;
                }
            }
            else
            {
                _virtualCenterItem--;
                if (_virtualCenterItem < 0)
                {
                    _virtualCenterItem = ListSize - 1;
                }
            }

            SetCenterItemIndex();
        }

        #endregion

        #region override Measure and Arrange Methods ---------------------

        protected override Size MeasureOverride(Size availableSize)
        {
            // Height is always ChildSize.Height. When the width is zero or unbounded it falls back
            // to the last rendered width, or 0 if there is none.
            availableSize.Height = ChildSize.Height;

            if (availableSize.Width == 0 || double.IsInfinity(availableSize.Width))
            {
                if (RenderSize.Width > 0)
                {
                    availableSize.Width = RenderSize.Width;
                }
                else
                {
                    availableSize.Width = 0;
                }
            }

            _childCounter = 0;

            _radiusX = availableSize.Width * RadiusModifier;
            _radiusY = _radiusX;

            _centerX = availableSize.Width * 0.5 - ChildSize.Width*0.5;
            _centerY = _radiusX;

            // The middle slot is Count / 2: 21 slots give 10 and 20 give 10, so even counts have
            // one more slot on the left.
            _centerItem = InternalChildren.Count / 2;

            _itemMinAngle = (-_centerItem) * ItemSpacing + CenterAngle;
            _itemMaxAngle = (_centerItem * ItemSpacing) + CenterAngle;

            // This is the angle from the centre to the outermost left slot. It is 0 with a single
            // slot, and both rotation calculations check for that before dividing.
            _totalItemSpread = Math.Abs(_itemMinAngle - CenterAngle);

            // Side offset in pixels, used for the slot margins.
            _itemMargin = availableSize.Width * ItemSlideSpacing;

            if (ListSize > 0)
            {
                foreach (FanViewItem child in InternalChildren)
                {
                    // This is the 0-based list position shown by this slot, and it matches
                    // CenterItemIndex, which is the centre slot's pos plus one. Example: with
                    // ListSize 100 and _virtualCenterItem 10, slot 10 asks for entry 0 and slot 0
                    // asks for entry 90, so the fan wraps round the list.
                    int pos = (_childCounter - _virtualCenterItem + ListSize) % ListSize;

                    if (_childCounter == _centerItem)
                    {
                        if (!child.HasContent)
                        {
                            RaiseEvent(new ContentRequestRoutedEventArgs(FanView.ContentRequestEvent, child, pos));
                        }
                    }
                    else
                    {
                        if (!child.HasContent)
                        {
                            RaiseEvent(new ContentRequestRoutedEventArgs(FanView.ContentRequestEvent, child, pos));
                        }

                        child.IsSelected = false;
                    }

                    // A slot without its own ChildAngle is new and gets its grid target. It starts
                    // 0.00011 rad short so its delta exceeds the 0.0001 settle threshold and the
                    // first frame positions it.
                    if (child.ReadLocalValue(ChildAngleProperty) == DependencyProperty.UnsetValue)
                    {
                        if (_childCounter == _centerItem)
                        {
                            child.SetValue(ChildAngleProperty, (CenterAngle - 0.00011));
                            child.SetValue(ChildTargetAngleProperty, CenterAngle);
                            child.SetValue(ChildRotationProperty, 0.0);

                            (InternalChildren[_centerItem] as FanViewItem).IsSelected = true;
                        }
                        else
                        {
                            double angle = ((_childCounter - _centerItem) * ItemSpacing) + CenterAngle;
                            child.SetValue(ChildAngleProperty, (angle - 0.00011));
                            child.SetValue(ChildTargetAngleProperty, angle);

                            double rotAng = 0.0d;
                            if (_totalItemSpread > 0)
                            {
                                if (angle < CenterAngle)
                                {
                                    rotAng = -(Math.Abs(CenterAngle - angle) / _totalItemSpread);
                                    child.Margin = new Thickness(-_itemMargin, 0, _itemMargin, 0);
                                }
                                else
                                {
                                    rotAng = (Math.Abs(CenterAngle - angle) / _totalItemSpread);
                                    child.Margin = new Thickness(_itemMargin, 0, -_itemMargin, 0);
                                }
                            }

                            double r = rotAng * MaximumItemRotation;
                            child.SetValue(ChildRotationProperty, r);
                        }

                        if (_childCounter == _centerItem)
                        {
                            child.SetValue(Panel.ZIndexProperty, _childCounter);
                        }
                        else if (_childCounter < _centerItem)
                        {
                            child.SetValue(Panel.ZIndexProperty, _childCounter);
                        }
                        else
                        {
                            child.SetValue(Panel.ZIndexProperty, (InternalChildren.Count - 1 - _childCounter));
                        }
                    }

                    // A location is only seeded for slots that never had one. Later positions come
                    // from PositionChild.
                    if (child.ReadLocalValue(ChildLocationProperty) == DependencyProperty.UnsetValue)
                    {
                        double ang = (double)child.ReadLocalValue(ChildAngleProperty);
                        double cos = Math.Cos(ang);
                        double sin = Math.Sin(ang);

                        double X = cos * _radiusX + _centerX;
                        double Y = sin * _radiusY + _centerY;

                        child.SetValue(ChildLocationProperty, new Point(X, Y));
                    }

                    _childCounter++;
                }
            }

            // Every measure starts frame updates, and they remove themselves once everything
            // settles.
            AddRenderHandler();

            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (ListSize > 0)
            {
                foreach (FanViewItem child in InternalChildren)
                {
                    // Each slot is arranged with its top-left at ChildLocation and the fixed
                    // ChildSize, and rotated about its own centre.
                    child.Arrange(new Rect((Point)child.ReadLocalValue(ChildLocationProperty), ChildSize));

                    child.RenderTransform = new RotateTransform((double)child.ReadLocalValue(ChildRotationProperty),
                        ChildSize.Width * 0.5, ChildSize.Height * 0.5);
                }
            }

            return finalSize;
        }

        #endregion
    }
}
