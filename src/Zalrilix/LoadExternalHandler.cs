/*
 * COM-visible callback whose apply, call and default member (DispId 0) each raise Load with empty
 * arguments, ignoring whatever is passed in.
 */
using System;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    [ComVisible(true)]
    public class LoadExternalHandler : ExternalHandler
    {
        public event EventHandler Load;

        public void apply(object function, object args)
        {
            this.fireEvent();
        }

        public void call(object function)
        {
            this.fireEvent();
        }

        [DispId(0)]
        public void fireEvent()
        {
            EventHandler handler = Load;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
