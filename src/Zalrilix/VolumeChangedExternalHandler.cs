using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript VolumeChangedExternalHandler. Any
    // time the volume on the TVUI controller changes, VolumeChanged is
    // raised and this passes the new volume.
    [ComVisible(true)]
    public class VolumeChangedExternalHandler : ExternalHandler
    {
        // Backing variable for VolumeChanged.
        private EventHandler<Zalrilix.VolumeChangedEventArgs> volumeChanged;
        
        public event EventHandler<VolumeChangedEventArgs> VolumeChanged
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<VolumeChangedEventArgs> current = volumeChanged;
                EventHandler<VolumeChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // The swap succeeds only while the field still equals previous. A concurrent
                    // change makes the loop retry with the value CompareExchange returned.
                    current = Interlocked.CompareExchange(ref this.volumeChanged,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<VolumeChangedEventArgs> current = volumeChanged;
                EventHandler<VolumeChangedEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.volumeChanged,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Called via DispId 0, the default dispatch member.
        /// </summary>
        [DispId(0)]
        public void OnVolumeChanged(object sender, object e)
        {
            object newVolume = GetProperty("new_volume", e);

            // The conversion runs only with subscribers, so a bad value throws only then.
            EventHandler<VolumeChangedEventArgs> handler = volumeChanged;
            if (handler != null)
            {
                // The volume is passed as the raw integer with no clamping. Null becomes 0, and a
                // fractional number is rounded, with halves going to even.
                handler(this, new VolumeChangedEventArgs(Convert.ToInt32(newVolume)));
            }
        }
    }
}
