/*
 * COM-visible callback that turns an error report into an Error event. apply takes the error type
 * and the info from the "0" and "1" entries of args, call receives them directly, and fireEvent
 * reads status_code and message from the info object.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    [ComVisible(true)]
    public class ErrorExternalHandler : ExternalHandler
    {
        public event EventHandler<ErrorEventArgs> Error;

        public void apply(object function, object args)
        {
            if (Error != null)
            {
                object errorType = GetProperty("0", args);
                object info = GetProperty("1", args);

                this.fireEvent(errorType, info);
            }
        }

        public void call(object function, object errorType, object info)
        {
            if (Error != null)
            {
                this.fireEvent(errorType, info);
            }
        }

        [DispId(0)]
        public void fireEvent(object errorType, object info)
        {
            EventHandler<ErrorEventArgs> handler = Error;
            if (handler != null)
            {
                object statusCode = GetProperty("status_code", info);
                object message = GetProperty("message", info);

                // Convert.ToInt32 throws on a status code that isn't numeric. A null status
                // becomes 0, and null strings become empty.
                handler(this, new ErrorEventArgs(Convert.ToString(errorType), Convert.ToInt32(statusCode), Convert.ToString(message)));
            }
        }
    }
}
