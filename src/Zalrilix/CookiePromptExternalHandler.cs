/*
 * COM-visible callback object whose apply, call and fireEvent members each raise CookiePrompt with
 * empty arguments, ignoring anything passed in.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    [ComVisible(true)]
    public class CookiePromptExternalHandler : ExternalHandler
    {
        public event EventHandler CookiePrompt;

        public void apply(object function, object args)
        {
            this.fireEvent();
        }

        public void call(object function)
        {
            this.fireEvent();
        }

        /// <summary>
        /// DispId 0 makes this the default dispatch member of the object.
        /// </summary>
        [DispId(0)]
        public void fireEvent()
        {
            EventHandler handler = CookiePrompt;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
