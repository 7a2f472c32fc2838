// Stand-in for the maker's shell library IXVEVO.PelnoRex.InfoviewWindow: the Window that the
// program's main view derives from, with the layout state the shell would give it.
using System.Windows;
using IXVEVO.PelnoRex.Library.SCHelpers;

namespace IXVEVO.PelnoRex.InfoviewWindow
{
    public class InfoviewWindow : Window
    {
        private LayoutState windowLayoutState = LayoutState.fullwidth;

        /// <summary>
        /// Follows the window's size: wider than 16:10 is center90vw, anything else fullwidth.
        /// </summary>
        public LayoutState WindowLayoutState
        {
            get { return windowLayoutState; }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            Size size = sizeInfo.NewSize;
            windowLayoutState = (size.Width > size.Height * 1.6) ? LayoutState.center90vw : LayoutState.fullwidth;
            base.OnRenderSizeChanged(sizeInfo);
        }
    }
}
