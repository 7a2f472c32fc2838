using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript PlayStateChangedExternalHandler. Any time the
    // playback state changes, PlayStateChanged is raised and passes the new state.
    [ComVisible(true)]
    public class PlayStateChangedExternalHandler : ExternalHandler
    {
        // Backing variable for PlayStateChanged.
        private EventHandler<Zalrilix.PlayStateChangedEventArgs> playStateChanged;

        public event EventHandler<PlayStateChangedEventArgs> PlayStateChanged
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<PlayStateChangedEventArgs> current = playStateChanged;
                EventHandler<PlayStateChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // The loop exits once CompareExchange finds the field unchanged since it was
                    // read, meaning this call's list was stored.
                    current = Interlocked.CompareExchange(ref this.playStateChanged,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<PlayStateChangedEventArgs> current = playStateChanged;
                EventHandler<PlayStateChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // Subtracting a handler not in the list leaves it unchanged, and removing the
                    // last one leaves null.
                    current = Interlocked.CompareExchange(ref this.playStateChanged,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Reached through the default dispatch member, DispId 0.
        /// </summary>
        [DispId(0)]
        public void OnPlayStateChanged(object sender, object e)
        {
            object newState = GetProperty("new_state", e);

            EventHandler<PlayStateChangedEventArgs> handler = playStateChanged;
            if (handler != null)
            {
                // The integer is cast to PlayState without a range check, so a value PlayState
                // does not define is passed on as is. Null becomes the value 0.
                handler(this, new PlayStateChangedEventArgs((PlayState)Convert.ToInt32(newState)));
            }
        }
    }
}
