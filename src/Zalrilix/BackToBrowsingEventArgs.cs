using System;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnBackToBrowsing.
    /// </summary>
    public class BackToBrowsingEventArgs : EventArgs
    {
        private bool handled;

        /// <summary>
        /// Gets or sets a value indicating whether the event
        /// has been handled. The value is passed back to the
        /// script after the event has been raised.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the event has been handled;
        ///   otherwise, <c>false</c>.
        /// </value>
        public bool Handled
        {
            get
            {
                return handled;
            }

            // This is the only writable member. Handlers set it, and its value after all of them
            // have run is written back to the script.
            set
            {
                handled = value;
            }
        }

        /// <summary>
        /// Starts from the script's own handled value.
        /// </summary>
        public BackToBrowsingEventArgs(bool handled)
        {
            Handled = handled;
        }
    }
}
