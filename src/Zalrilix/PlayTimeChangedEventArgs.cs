using System;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnPlayTimeChanged.
    /// </summary>
    public class PlayTimeChangedEventArgs : EventArgs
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

            // Set only by the constructor, so every handler sees the same position.
            private set
            {
                newTime = value;
            }
        }

        /// <summary>
        /// Holds the script's milliseconds as a TimeSpan: 1500 ms gives 1.5 seconds.
        /// </summary>
        public PlayTimeChangedEventArgs(TimeSpan newTime)
        {
            NewTime = newTime;
        }
    }
}
