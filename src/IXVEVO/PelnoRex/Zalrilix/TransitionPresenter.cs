using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// A ContentControl that plays a Transition from its old content to its new content. Each
    /// content stays in the host it was shown in: the hosts swap roles, so no visual is moved.
    /// </summary>
    public class TransitionPresenter : ContentControl
    {
        public static readonly DependencyProperty TransitionProperty =
            DependencyProperty.Register("Transition", typeof(Transition), typeof(TransitionPresenter));

        public static readonly DependencyProperty TransitionSelectorProperty =
            DependencyProperty.Register("TransitionSelector", typeof(TransitionSelector), typeof(TransitionPresenter));

        public static readonly DependencyProperty IsTransitionEnabledProperty =
            DependencyProperty.Register("IsTransitionEnabled", typeof(bool), typeof(TransitionPresenter), new PropertyMetadata(true));

        public static readonly RoutedEvent TransitionCompletedEvent =
            EventManager.RegisterRoutedEvent("TransitionCompleted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TransitionPresenter));

        private Grid hosts = new Grid();
        private ContentPresenter currentHost = new ContentPresenter();
        private ContentPresenter previousHost = new ContentPresenter();

        public TransitionPresenter()
        {
            // The hosts replace the template, so the content is shown only by them.
            this.Template = null;
            hosts.Children.Add(previousHost);
            hosts.Children.Add(currentHost);
            this.AddVisualChild(hosts);
        }

        public Transition Transition
        {
            get { return (Transition)GetValue(TransitionProperty); }
            set { SetValue(TransitionProperty, value); }
        }

        public TransitionSelector TransitionSelector
        {
            get { return (TransitionSelector)GetValue(TransitionSelectorProperty); }
            set { SetValue(TransitionSelectorProperty, value); }
        }

        public bool IsTransitionEnabled
        {
            get { return (bool)GetValue(IsTransitionEnabledProperty); }
            set { SetValue(IsTransitionEnabledProperty, value); }
        }

        public event RoutedEventHandler TransitionCompleted
        {
            add { AddHandler(TransitionCompletedEvent, value); }
            remove { RemoveHandler(TransitionCompletedEvent, value); }
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return hosts;
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);

            // With no old content the transition plays from the empty host: the new content fades in.
            Transition transition = null;
            if (IsTransitionEnabled)
            {
                transition = Transition;
                if (transition == null && TransitionSelector != null)
                {
                    transition = TransitionSelector.SelectTransition(oldContent, newContent);
                }
            }

            // The host showing the old content becomes the previous host, the other one takes
            // the new content and goes on top.
            ContentPresenter host = previousHost;
            previousHost = currentHost;
            currentHost = host;
            currentHost.Content = newContent;
            Panel.SetZIndex(currentHost, 1);
            Panel.SetZIndex(previousHost, 0);

            if (transition == null)
            {
                EndHosts();
            }
            else
            {
                transition.BeginTransition(this, previousHost, currentHost);
            }
        }

        /// <summary>
        /// Called by a transition when it has played into newContent. A transition whose host no
        /// longer shows the current content was replaced by a newer one, and is ignored.
        /// </summary>
        public void EndTransition(ContentPresenter newContent)
        {
            if (newContent == currentHost)
            {
                EndHosts();
                RaiseEvent(new RoutedEventArgs(TransitionCompletedEvent, this));
            }
        }

        private void EndHosts()
        {
            previousHost.BeginAnimation(UIElement.OpacityProperty, null);
            currentHost.BeginAnimation(UIElement.OpacityProperty, null);
            previousHost.Content = null;
        }
    }
}
