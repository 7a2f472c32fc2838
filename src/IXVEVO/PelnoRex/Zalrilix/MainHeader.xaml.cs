/*
 * A header user control that keeps its logo inset by a quarter of its own height on every resize,
 * and switches between a 72 and a 108 unit height.
 */
using System.Windows;
using System.Windows.Controls;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Interaction logic for MainHeader.xaml
    /// </summary>
    public partial class MainHeader : UserControl
    {
        public MainHeader()
        {
            InitializeComponent();
            SizeChanged += delegate(object d, SizeChangedEventArgs e)
            {
                // At a height of 72 the margin is 18 on the left, top and bottom, with none on the
                // right.
                double dMargin = this.ActualHeight / 4;
                Logo.Margin = new Thickness(dMargin, dMargin, 0, dMargin);
            };
        }

        public void EnterLargeMode()
        {
            this.Height = 108;
        }

        public void ExitLargeMode()
        {
            this.Height = 72;
        }
    }
}
