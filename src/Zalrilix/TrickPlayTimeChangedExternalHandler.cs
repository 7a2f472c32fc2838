using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript TrickPlayTimeChangedExternalHandler. Any time the
    // server playback position is updated (trick play), TrickPlayTimeChanged is raised
    // and passes the new position (given in milliseconds).
    [ComVisible(true)]
    public class TrickPlayTimeChangedExternalHandler : ExternalHandler
    {
        // Backing variable for TrickPlayTimeChanged.
        private EventHandler<Zalrilix.TrickPlayTimeChangedEventArgs> trickPlayTimeChanged;

        public event EventHandler<TrickPlayTimeChangedEventArgs> TrickPlayTimeChanged
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<TrickPlayTimeChangedEventArgs> current = trickPlayTimeChanged;
                EventHandler<TrickPlayTimeChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // previous + value builds a new delegate. The field is replaced only if no
                    // other thread changed it since previous was read.
                    current = Interlocked.CompareExchange(ref this.trickPlayTimeChanged,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<TrickPlayTimeChangedEventArgs> current = trickPlayTimeChanged;
                EventHandler<TrickPlayTimeChangedEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.trickPlayTimeChanged,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// DispId 0 is the default member, so the script reaches this by calling the handler
        /// object.
        /// </summary>
        [DispId(0)]
        public void OnTrickPlayTimeChanged(object sender, object e)
        {
            // Read even with no subscribers, but only converted when one exists.
            object newTime = GetProperty("new_time", e);

            EventHandler<TrickPlayTimeChangedEventArgs> handler = trickPlayTimeChanged;
            if (handler != null)
            {
                // Uses the same millisecond scale as play time: 2500 becomes 2.5 seconds. Null
                // gives zero, and out-of-range numbers throw OverflowException.
                handler(this, new TrickPlayTimeChangedEventArgs(TimeSpan.FromMilliseconds(Convert.ToInt32(newTime))));
            }
        }
    }
}
