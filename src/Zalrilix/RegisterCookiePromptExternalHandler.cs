using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript RegisterCookiePromptExternalHandler. Called when a
    // zalrilix user registration is needed.
    [ComVisible(true)]
    public class RegisterCookiePromptExternalHandler : ExternalHandler
    {
        // Backing variable for RegisterCookiePrompt.
        private EventHandler<EventArgs> registerCookiePrompt;
        
        public event EventHandler<EventArgs> RegisterCookiePrompt
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<EventArgs> current = registerCookiePrompt;
                EventHandler<EventArgs> previous;
                do
                {
                    previous = current;
                    // Retries until CompareExchange confirms the field was still previous, so
                    // concurrent subscribes are not lost.
                    current = Interlocked.CompareExchange(ref this.registerCookiePrompt,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<EventArgs> current = registerCookiePrompt;
                EventHandler<EventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.registerCookiePrompt,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// DispId 0 makes this the default member the script invokes. Unlike the other handlers, e
        /// is never read.
        /// </summary>
        [DispId(0)]
        public void OnRegisterCookiePrompt(object sender, object e)
        {
            // With no subscribers, the call from script does nothing.
            EventHandler<EventArgs> handler = registerCookiePrompt;
            if (handler != null)
            {
                // EventArgs.Empty carries no data, so handlers learn only that the prompt was
                // raised.
                handler(this, EventArgs.Empty);
            }
        }
    }
}
