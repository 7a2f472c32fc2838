// Stand-in for the maker's shell library IXVEVO.PelnoRex.Library.SCHelpers: only the layout
// states that the program reads.
namespace IXVEVO.PelnoRex.Library.SCHelpers
{
    /// <summary>
    /// How the shell lays a window out on the screen.
    /// </summary>
    public enum LayoutState
    {
        fullwidth,
        center90vw
    }
}
