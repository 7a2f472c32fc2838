using System;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnUserOpsChanged.
    /// </summary>
    public class UserOpsChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Backing variable for NewUserOps.
        /// </summary>
        private UserOps newUserOps;

        /// <summary>
        /// Gets the new user operations.
        /// </summary>
        /// <value>
        /// The new user operations.
        /// </value>
        public UserOps NewUserOps
        {
            get
            {
                return newUserOps;
            }

            private set
            {
                newUserOps = value;
            }
        }

        /// <summary>
        /// NewUserOps is a flag set. Test bits with a mask rather than comparing for equality,
        /// since several ops can be set at once.
        /// </summary>
        public UserOpsChangedEventArgs(UserOps newUserOps)
        {
            NewUserOps = newUserOps;
        }
    }
}
