using System;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Fades elements in and out, and runs an action later on the UI thread.
    /// </summary>
    public static class AnimationHelper
    {
        /// <summary>
        /// The fade last started on an element, so that a fade-out that another fade replaced
        /// does not hide the element when it ends.
        /// </summary>
        private static readonly DependencyProperty FadeProperty = DependencyProperty.RegisterAttached("Fade", typeof(DoubleAnimation), typeof(AnimationHelper));

        private static readonly TimeSpan defaultDuration = TimeSpan.FromMilliseconds(300);

        public static void FadeIn(UIElement element)
        {
            FadeIn(element, 1, defaultDuration, TimeSpan.Zero);
        }

        /// <summary>
        /// Makes the element visible at once and animates its opacity up to the given value,
        /// starting after beginTime.
        /// </summary>
        public static void FadeIn(UIElement element, double opacity, TimeSpan duration, TimeSpan beginTime)
        {
            DoubleAnimation animation = new DoubleAnimation(opacity, new Duration(duration));
            animation.BeginTime = beginTime;
            element.SetValue(FadeProperty, animation);
            element.Visibility = Visibility.Visible;
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        public static void FadeOut(UIElement element)
        {
            FadeOut(element, 0, defaultDuration);
        }

        /// <summary>
        /// Animates the element's opacity down to the given value and hides it when done, unless
        /// another fade, or a plain opacity animation, has replaced it in the meantime.
        /// </summary>
        public static void FadeOut(UIElement element, double opacity, TimeSpan duration)
        {
            DoubleAnimation animation = new DoubleAnimation(opacity, new Duration(duration));
            animation.Completed += delegate
            {
                if (element.GetValue(FadeProperty) == animation && element.Opacity == opacity)
                {
                    element.Visibility = Visibility.Hidden;
                }
            };
            element.SetValue(FadeProperty, animation);
            element.BeginAnimation(UIElement.OpacityProperty, animation);
        }

        /// <summary>
        /// Runs the action once, on the current thread's dispatcher, after the given time.
        /// </summary>
        public static void Delay(TimeSpan time, Action action)
        {
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = time;
            timer.Tick += delegate
            {
                timer.Stop();
                action();
            };
            timer.Start();
        }
    }
}
