using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// A cross-fade from a TransitionPresenter's old content to its new content.
    /// </summary>
    public class Transition : DependencyObject
    {
        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.Register("Duration", typeof(Duration), typeof(Transition), new PropertyMetadata(new Duration(TimeSpan.FromMilliseconds(300))));

        public Duration Duration
        {
            get { return (Duration)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        /// <summary>
        /// Fades the old content out while the new content fades in, then tells the presenter
        /// that the transition is over.
        /// </summary>
        public virtual void BeginTransition(TransitionPresenter presenter, ContentPresenter oldContent, ContentPresenter newContent)
        {
            DoubleAnimation fadeOut = new DoubleAnimation(1, 0, Duration);
            DoubleAnimation fadeIn = new DoubleAnimation(0, 1, Duration);
            fadeIn.Completed += delegate { presenter.EndTransition(newContent); };

            oldContent.BeginAnimation(UIElement.OpacityProperty, fadeOut);
            newContent.BeginAnimation(UIElement.OpacityProperty, fadeIn);
        }
    }
}
