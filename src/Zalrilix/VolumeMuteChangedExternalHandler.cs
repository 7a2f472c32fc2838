using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript VolumeMuteChangedExternalHandler. Any
    // time the volume mute state on the TVUI controller changes, VolumeMuteChanged is
    // raised and this passes the new volume mute state.
    [ComVisible(true)]
    public class VolumeMuteChangedExternalHandler : ExternalHandler
    {
        // Backing variable for VolumeMuteChanged.
        private EventHandler<Zalrilix.VolumeMuteChangedEventArgs> volumeMuteChanged;
        
        public event EventHandler<VolumeMuteChangedEventArgs> VolumeMuteChanged
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<VolumeMuteChangedEventArgs> current = volumeMuteChanged;
                EventHandler<VolumeMuteChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // Combining with previous, not the live field, and then comparing keeps
                    // concurrent adds from overwriting each other.
                    current = Interlocked.CompareExchange(ref this.volumeMuteChanged,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<VolumeMuteChangedEventArgs> current = volumeMuteChanged;
                EventHandler<VolumeMuteChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // Removing a handler that is not subscribed leaves the list as it is.
                    current = Interlocked.CompareExchange(ref this.volumeMuteChanged,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// This is the default dispatch member, so script calling this object lands here.
        /// </summary>
        [DispId(0)]
        public void OnVolumeMuteChanged(object sender, object e)
        {
            object newMute = GetProperty("new_mute", e);

            EventHandler<VolumeMuteChangedEventArgs> handler = volumeMuteChanged;
            if (handler != null)
            {
                // Mute stays an integer rather than a bool, and whatever number the script sends
                // is passed on. Null becomes 0, and a fractional value is rounded, with halves
                // going to even.
                handler(this, new VolumeMuteChangedEventArgs(Convert.ToInt32(newMute)));
            }
        }
    }
}
