using System.Windows.Controls;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Interaction logic for LoadingView.xaml: holds the wait animation that shows while the
    /// service is asked.
    /// </summary>
    public partial class LoadingView : UserControl
    {
        public LoadingView()
        {
            InitializeComponent();
        }
    }
}
