using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript PlayTimeChangedExternalHandler. Any time the
    // server playback position is updated (normal play), PlayTimeChanged is raised
    // and passes the new position (given in milliseconds).
    [ComVisible(true)]
    public class PlayTimeChangedExternalHandler : ExternalHandler
    {
        // Backing variable for PlayTimeChanged.
        private EventHandler<Zalrilix.PlayTimeChangedEventArgs> playTimeChanged;

        public event EventHandler<PlayTimeChangedEventArgs> PlayTimeChanged
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<PlayTimeChangedEventArgs> current = playTimeChanged;
                EventHandler<PlayTimeChangedEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.playTimeChanged,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<PlayTimeChangedEventArgs> current = playTimeChanged;
                EventHandler<PlayTimeChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // Removing a handler that was never added leaves the list unchanged, and
                    // removing the last one stores null.
                    current = Interlocked.CompareExchange(ref this.playTimeChanged,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Invoked through DispId 0, the default dispatch member.
        /// </summary>
        [DispId(0)]
        public void OnPlayTimeChanged(object sender, object e)
        {
            object newTime = GetProperty("new_time", e);

            // The conversion below runs only when someone is subscribed, so a bad new_time goes
            // unnoticed otherwise.
            EventHandler<PlayTimeChangedEventArgs> handler = playTimeChanged;
            if (handler != null)
            {
                // new_time is in milliseconds: 90500 becomes 00:01:30.5. A fractional value is
                // rounded, with halves going to even. Null gives zero, and values beyond Int32
                // range throw OverflowException.
                handler(this, new PlayTimeChangedEventArgs(TimeSpan.FromMilliseconds(Convert.ToInt32(newTime))));
            }
        }
    }
}
