using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    /// <summary>
    /// Base of the handlers that the page's script calls. Handed to the script through a
    /// DispatchWrapper, so the script reaches the handler's DispId 0 member by calling it.
    /// </summary>
    [ComVisible(true)]
    public class ExternalHandler
    {
        /// <summary>
        /// Reads a property of a script object by late binding, as PlayerControl does for the
        /// player control. An unknown property throws.
        /// </summary>
        protected Object GetProperty(String propertyName, Object target)
        {
            return target.GetType().InvokeMember(
                        propertyName,
                        BindingFlags.GetProperty,
                        null,
                        target,
                        null);
        }
    }
}
