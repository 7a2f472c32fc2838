using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    /// <summary>
    /// Visible to COM so the page script can reach it.
    /// </summary>
    [ComVisible(true)]
    public class BackToBrowsingExternalHandler : ExternalHandler
    {
        // Backing variable for BackToBrowsing.
        private EventHandler<Zalrilix.BackToBrowsingEventArgs> backToBrowsing;
        
        public event EventHandler<BackToBrowsingEventArgs> BackToBrowsing
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<BackToBrowsingEventArgs> current = backToBrowsing;
                EventHandler<BackToBrowsingEventArgs> previous;
                do
                {
                    previous = current;
                    // CompareExchange stores the combined list only if the field still holds
                    // previous, and returns what it found. A mismatch means another thread won, so
                    // we retry.
                    current = Interlocked.CompareExchange(ref this.backToBrowsing,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<BackToBrowsingEventArgs> current = backToBrowsing;
                EventHandler<BackToBrowsingEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.backToBrowsing,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// DispId 0 is the default member, so script that calls the object itself lands here.
        /// </summary>
        [DispId(0)]
        public void OnBackToBrowsing(object sender, object e)
        {
            object handled = GetProperty("handled", e);

            // With no subscribers, the script's handled value is left untouched.
            EventHandler<BackToBrowsingEventArgs> handler = backToBrowsing;
            if (handler != null)
            {
                // A null handled converts to false. All handlers share this one instance, so the
                // last one to set Handled decides.
                BackToBrowsingEventArgs args = new BackToBrowsingEventArgs(Convert.ToBoolean(handled));
                handler(this, args);

                // To save us the trouble of a dynamic cast, reflection is used to send the value
                // back to JavaScript.
                e.GetType().InvokeMember("handled",
                                         System.Reflection.BindingFlags.SetProperty,
                                         null, e,
                                         new object[] { args.Handled });
            }
        }
    }
}
