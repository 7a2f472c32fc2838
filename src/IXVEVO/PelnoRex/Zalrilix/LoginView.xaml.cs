/*
 * Code-behind for the login view. It changes margins and a column width as the view is resized,
 * and adds a customised password box into the LoginInfo grid. Pressing Enter in that box acts like
 * clicking Continue. The box's tooltip shows a prompt only while the box is empty.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Interaction logic for LoginView.xaml
    /// </summary>
    public partial class LoginView : UserControl
    {
        private CustomizedPasswordBox _passwordBox;
        public CustomizedPasswordBox passwordBox
        {
            get { return _passwordBox; }
            set { _passwordBox = value; }
        }

        #region login view
        public LoginView()
        {
            // Has to come first, because RootPanel, RootPanel2, ConnectorColumn, LoginInfo and
            // Continue are created from the XAML here.
            InitializeComponent();

            this.SizeChanged+= delegate(object d, SizeChangedEventArgs e)
            {
                // control the margins of the panels according to screen resolution
                if(this.ActualHeight < 500)
                {
                    // Under 500 px of height, the top margins shrink from 90 and 65 to 5 so that
                    // the panels still fit.
                    RootPanel.Margin = new Thickness(50,5,50,0);
                    RootPanel2.Margin = new Thickness(50,5,50,0);
                }
                else
                {
                    RootPanel.Margin = new Thickness(50,90,50,0);
                    RootPanel2.Margin = new Thickness(50,65,0,0);
                }
                 
                // control the Connector column's width
                if(this.ActualWidth < 1132)
                {
                    // Below 1132 px of width, the column sizes to its content; at 1132 px or more
                    // it is fixed at 140 px.
                    ConnectorColumn.Width = GridLength.Auto;
                }
                else
                {
                    ConnectorColumn.Width = new GridLength(140);
                }
            };

            // replace the original Password control with a customized PasswordBox
            passwordBox = new CustomizedPasswordBox();
            passwordBox.Name = "Password";
            // Each of these calls takes its value from the resource with the given key and follows
            // that resource if it changes.
            passwordBox.SetResourceReference(StyleProperty, "NoirTextBox");
            passwordBox.SetResourceReference(VerticalAlignmentProperty, "Center");
            passwordBox.SetResourceReference(HorizontalAlignmentProperty, "Stretch");
            passwordBox.SetResourceReference(ToolTipProperty, "enter_password");
            passwordBox.SetResourceReference(MarginProperty, "114,0,0,0");
            // The box is added to the LoginInfo grid and then placed at row 0, column 1.
            LoginInfo.Children.Add(passwordBox);
            Grid.SetRow(passwordBox, 0);
            Grid.SetColumn(passwordBox, 1);

            // handle the enter key pressed event and text change event
            passwordBox.KeyUp += new KeyEventHandler(passwordBox_KeyUp);
            // Both handlers are attached after the box is built, so they apply only to this
            // instance.
            passwordBox.TextChanged += new TextChangedEventHandler(passwordBox_TextChanged);

        }
        #endregion

        #region tigger the Continue button click, if enter key pressed
        void passwordBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // When the text is empty the tooltip is the "enter_password" resource, which
            // FindResource throws on if it is missing; otherwise the tooltip is cleared.
            if (passwordBox.Text.Length < 1)
                passwordBox.ToolTip = this.FindResource("enter_password") as string;
            else
                passwordBox.ToolTip = string.Empty;
        }

        void passwordBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                // Raises Click directly on Continue, so its Click handlers run as though the
                // button had been clicked.
                Continue.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));                
            }
        }
        #endregion

    }
}
