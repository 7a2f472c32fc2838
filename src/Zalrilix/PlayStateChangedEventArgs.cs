using System;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnPlayStateChanged.
    /// </summary>
    public class PlayStateChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Backing variable for NewState.
        /// </summary>
        private PlayState newState;

        /// <summary>
        /// Gets the new playback state of the zalrilix movie.
        /// </summary>
        /// <value>
        /// The new playback state.
        /// </value>
        public PlayState NewState
        {
            get
            {
                return newState;
            }

            // Set only by the constructor. NewState may hold a number PlayState does not define,
            // since it is cast from the script value.
            private set
            {
                newState = value;
            }
        }

        public PlayStateChangedEventArgs(PlayState newState)
        {
            NewState = newState;
        }
    }
}
