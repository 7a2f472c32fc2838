/*
 * Base type that picks a Transition between old and new content; the default returns null.
 */
using System.Windows;

using System.Windows.Media.Animation;

namespace IXVEVO.PelnoRex.Zalrilix
{
    public class TransitionSelector : DependencyObject
    {
        public virtual Transition SelectTransition(object oldContent, object newContent)
        {
            return null;
        }
    }

}
