using System;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnTrickPlayTimeChanged.
    /// </summary>
    public class TrickPlayTimeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Backing variable for NewTime.
        /// </summary>
        private TimeSpan newTime;

        /// <summary>
        /// Gets the new playback time of the zalrilix movie.
        /// </summary>
        /// <value>
        /// The new playback time.
        /// </value>
        public TimeSpan NewTime
        {
            get
            {
                return newTime;
            }

            // The private setter fixes the position when the args are built, and all handlers
            // share it unchanged.
            private set
            {
                newTime = value;
            }
        }

        /// <summary>
        /// Shaped like PlayTimeChangedEventArgs but a distinct type, so a handler for one event
        /// cannot subscribe to the other.
        /// </summary>
        public TrickPlayTimeChangedEventArgs(TimeSpan newTime)
        {
            NewTime = newTime;
        }
    }
}
