/*
 * Carries an error's type, numeric status code and message. The constructor sets them, and the
 * private setters keep them read-only outside this class.
 */
using System;

namespace Zalrilix
{
    public class ErrorEventArgs : EventArgs
    {
        public string ErrorType { get; private set; }
        public int StatusCode { get; private set; }
        public string Message { get; private set; }

        public ErrorEventArgs(string errorType, int statusCode, string message)
        {
            this.ErrorType = errorType;
            this.StatusCode = statusCode;
            this.Message = message;
        }
    }
}
