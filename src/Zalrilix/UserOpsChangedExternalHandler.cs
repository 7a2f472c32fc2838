using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript UserOpsChangedExternalHandler. Any
    // time the set of available user operations on the TVUI controller
    // changes, UserOpsChanged is raised and this passes the new bitfield
    // of available user ops.
    [ComVisible(true)]
    public class UserOpsChangedExternalHandler : ExternalHandler
    {
        // Backing variable for UserOpsChanged.
        private EventHandler<Zalrilix.UserOpsChangedEventArgs> userOpsChanged;
        
        public event EventHandler<UserOpsChangedEventArgs> UserOpsChanged
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<UserOpsChangedEventArgs> current = userOpsChanged;
                EventHandler<UserOpsChangedEventArgs> previous;
                do
                {
                    previous = current;
                    // If another thread swapped the field first, CompareExchange returns that
                    // newer list and the loop combines with it on the next pass.
                    current = Interlocked.CompareExchange(ref this.userOpsChanged,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<UserOpsChangedEventArgs> current = userOpsChanged;
                EventHandler<UserOpsChangedEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.userOpsChanged,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// DispId 0, the default member, is what the script reaches by calling this object.
        /// </summary>
        [DispId(0)]
        public void OnUserOpsChanged(object sender, object e)
        {
            object newUserOps = GetProperty("new_user_ops", e);

            EventHandler<UserOpsChangedEventArgs> handler = userOpsChanged;
            if (handler != null)
            {
                // new_user_ops is a bitfield cast straight to UserOps: 5 yields the flags worth 1
                // and 4 together. No bits are masked, so unknown bits pass through. Null gives 0.
                handler(this, new UserOpsChangedEventArgs((UserOps)Convert.ToInt32(newUserOps)));
            }
        }
    }
}
