using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using IXVEVO.PelnoRex.Zalrilix.Properties;

namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Interaction logic for MainView.xaml: signs the user in, then switches between the sign-in
    /// view and the instant queue.
    /// </summary>
    public partial class MainView : IXVEVO.PelnoRex.InfoviewWindow.InfoviewWindow
    {
        #region public members
        public static MainView Instance = null;
        public static ZalrilixFramework ZalrilixFramework = new ZalrilixFramework(Settings.Default.ApiBaseUrl, Settings.Default.ConsumerKey, Settings.Default.ConsumerSecret);

        /// <summary>
        /// The RememberMe choice of the last sign-in, which the player passes to the cookie prompt.
        /// </summary>
        public bool isRemeberMe = false;

        public PlayerView PlayerView { get; set; }
        #endregion

        #region private members
        private LoginView loginView;
        private InstantQueueView instantQueueView;
        private VisualTreePerfHelper visualTreePerfHelper;
        private bool isSignedIn = false;
        #endregion

        public MainView()
        {
            // Set first: the views and the player reach this window through Instance.
            Instance = this;
            InitializeComponent();

            PlayerView = new PlayerView();

            ViewPresenter.Transition = new Transition();
            visualTreePerfHelper = new VisualTreePerfHelper(ViewPresenter);

            loginView = new LoginView();
            loginView.Tag = "LoginView";
            loginView.Continue.Click += new RoutedEventHandler(Continue_Click);
            loginView.StartFreeTrial.Click += delegate { Process.Start(Settings.Default.SignUpUrl); };

            instantQueueView = new InstantQueueView();
            instantQueueView.Tag = "InstantQueueView";

            SizeChanged += delegate { UpdateLayoutState(); };
            StateChanged += delegate { UpdateLayoutState(); };
            // The medium tile shows the centred title once the fan has settled on it.
            instantQueueView.InstantQueue.FinishRotating += delegate { UpdateLayoutState(); };

            ZalrilixStorage.Load();
            CredentialsManager credentials = ZalrilixStorage.Instance.Credentials;
            if (!string.IsNullOrEmpty(credentials.UserName) && !string.IsNullOrEmpty(credentials.Password))
            {
                loginView.Email.Text = credentials.UserName;
                loginView.RememberMe.IsChecked = true;
                SignIn(credentials.UserName, credentials.Password, true);
            }
            else
            {
                ShowView(loginView);
            }
        }

        #region sign in
        void Continue_Click(object sender, RoutedEventArgs e)
        {
            string email = loginView.Email.Text;
            string password = loginView.passwordBox.Text;

            if (email.Length == 0 || password.Length == 0)
            {
                loginView.ErrorPrompt.Text = FindResource("login_empty") as string;
            }
            else
            {
                loginView.ErrorPrompt.Text = string.Empty;
                SignIn(email, password, loginView.RememberMe.IsChecked == true);
            }
        }

        /// <summary>
        /// Signs in off the UI thread. The credentials are kept only when rememberMe is set; a new
        /// CredentialsManager forgets the ones kept before.
        /// </summary>
        private void SignIn(string email, string password, bool rememberMe)
        {
            LoadingView.Waiter.Show();

            LoginDelegate login = new LoginDelegate(ZalrilixFramework.Login);
            login.BeginInvoke(email, password, delegate(IAsyncResult result)
            {
                bool isLoggedIn = login.EndInvoke(result);

                this.Dispatcher.Invoke(new System.Windows.Forms.MethodInvoker(delegate
                {
                    if (!isLoggedIn)
                    {
                        LoadingView.Waiter.Hide();
                        ShowView(loginView);
                        loginView.ErrorPrompt.Text = FindResource("login_failed") as string;
                        return;
                    }

                    isSignedIn = true;
                    isRemeberMe = rememberMe;
                    if (rememberMe)
                    {
                        ZalrilixStorage.Instance.Credentials.UserName = email;
                        ZalrilixStorage.Instance.Credentials.Password = password;
                    }
                    else
                    {
                        ZalrilixStorage.Instance.Credentials = new CredentialsManager();
                    }
                    ZalrilixStorage.Save();

                    // The queue's load hides the wait animation when it is done.
                    ShowView(instantQueueView);
                    instantQueueView.LoadQueue();
                }));
            }, null);
        }

        /// <summary>
        /// Shows the sign-in view again, still holding the signed-in e-mail, so the user can sign in
        /// as another user or stop being remembered.
        /// </summary>
        public void ShowSettings()
        {
            loginView.ErrorPrompt.Text = string.Empty;
            loginView.RememberMe.IsChecked = isRemeberMe;
            ShowView(loginView);
        }
        #endregion

        #region layout
        private void ShowView(FrameworkElement view)
        {
            ViewPresenter.Content = visualTreePerfHelper.CacheIncomingVisualOnly(view);
        }

        /// <summary>
        /// A maximized window gets the large header. A window narrower than it is high is the
        /// shell's medium tile: it shows the centred title of the queue instead of the views.
        /// </summary>
        private void UpdateLayoutState()
        {
            if (WindowState == WindowState.Maximized)
            {
                MainHeader.EnterLargeMode();
            }
            else
            {
                MainHeader.ExitLargeMode();
            }

            if (ActualWidth < ActualHeight)
            {
                UIElementCollection items = instantQueueView.InstantQueue.Children;
                FanViewItem centreItem = (items.Count > 0) ? items[items.Count / 2] as FanViewItem : null;

                if (isSignedIn && centreItem != null && centreItem.Content is Image)
                {
                    MediumView.SetMovieInfo(centreItem.Content as Image, instantQueueView.MovieTitle.Text);
                }
                else
                {
                    MediumView.SetMovieInfo(null, "");
                }
                Views.Visibility = Visibility.Hidden;
                MediumView.Visibility = Visibility.Visible;
            }
            else
            {
                MediumView.Visibility = Visibility.Collapsed;
                Views.Visibility = Visibility.Visible;
            }
        }
        #endregion

        private delegate bool LoginDelegate(string userName, string password);
    }
}
