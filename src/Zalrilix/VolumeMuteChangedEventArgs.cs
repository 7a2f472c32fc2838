using System;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnVolumeMuteChanged.
    /// </summary>
    public class VolumeMuteChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Backing variable for NewMute.
        /// </summary>
        private int newMute;

        /// <summary>
        /// Gets the new volume mute state.
        /// </summary>
        /// <value>
        /// The new volume mute state.
        /// </value>
        public int NewMute
        {
            get
            {
                return newMute;
            }

            private set
            {
                newMute = value;
            }
        }

        /// <summary>
        /// Kept as the integer the script sent, not a bool, and fixed once constructed.
        /// </summary>
        public VolumeMuteChangedEventArgs(int newMute)
        {
            NewMute = newMute;
        }
    }
}
