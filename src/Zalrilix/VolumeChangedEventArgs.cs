using System;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnVolumeChanged.
    /// </summary>
    public class VolumeChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Backing variable for NewVolume.
        /// </summary>
        private int newVolume;

        /// <summary>
        /// Gets the new volume.
        /// </summary>
        /// <value>
        /// The new volume.
        /// </value>
        public int NewVolume
        {
            get
            {
                return newVolume;
            }

            private set
            {
                newVolume = value;
            }
        }

        /// <summary>
        /// Holds the raw volume integer from the script, unscaled and unclamped. It cannot change
        /// after construction.
        /// </summary>
        public VolumeChangedEventArgs(int newVolume)
        {
            NewVolume = newVolume;
        }
    }
}
