/*
 * Runs a WPF application through a single-instance wrapper built on the Visual Basic
 * WindowsFormsApplicationBase. The manager's startup scans the command line for "standalone" to
 * set a shared static flag, then creates the App, loads its XAML content and runs it. A later
 * launch of the program is routed to the first instance, which brings its main window forward. Any
 * exception that reaches the dispatcher is shown to the user in a message box.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.VisualBasic.ApplicationServices;


namespace IXVEVO.PelnoRex.Zalrilix
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public class App : System.Windows.Application
    {
        /// <summary>
        /// the default value of standalone is false
        /// when running as standalone, it should be set as true
        /// </summary>
        static bool standalone = false;

        /// <summary>
        /// Guards InitializeComponent so the startup URI and XAML content are set up only once for
        /// each App instance.
        /// </summary>
        private bool _contentLoaded;

        public static bool StandAlone
        {
            get { return standalone; }
            set { standalone = value; }
        }

        protected override void OnStartup(System.Windows.StartupEventArgs e)
        {
            base.OnStartup(e);
        }

        public App()
        {
            // Wired in the constructor so the handler is in place before InitializeComponent or
            // Run can raise anything.
            DispatcherUnhandledException += new System.Windows.Threading.DispatcherUnhandledExceptionEventHandler(Current_DispatcherUnhandledException);
        }

        static void Current_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.Message + Environment.NewLine + e.Exception.StackTrace);
        }

        public void Activate()
        {
            // MainWindow stays null until the startup window has been created, so an early second
            // launch does nothing here.
            if (MainWindow != null)
            {
                MainWindow.Activate();
            }
        }

        #region application entry point from design
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded == true)
            {
                return;
            }
            else
            {
                _contentLoaded = true;
            }

            // the startup uri is always set as MainView
            this.StartupUri = new System.Uri("MainView.xaml", System.UriKind.Relative);

            //Load current assembly to app aggregate resource
            System.Uri resourceLocater = new System.Uri("/HPPelnoRexZalrilix;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }

        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main()
        {
            // InitializeComponent has to come before Run, because it sets the StartupUri that Run
            // uses to open the first window; Run then blocks until shutdown.
            App app = new App();
            app.InitializeComponent();
            app.Run();
        }

        #endregion
    }

    public class SingleInstanceManager : WindowsFormsApplicationBase
    {
        App app;

        public SingleInstanceManager()
        {
            // Set in the constructor so it is already in effect when Run checks for an existing
            // instance.
            this.IsSingleInstance = true;
        }

        protected override bool OnStartup(Microsoft.VisualBasic.ApplicationServices.StartupEventArgs e)
        {
            // determine whether it is running as standalone
            App.StandAlone = false;

            // The array's first element is the executable path. The comparison matches whole
            // arguments only, ignoring case, so "STANDALONE" sets the flag but "-standalone" does
            // not.
            string[] cmd = Environment.GetCommandLineArgs();

            foreach (string s in cmd)
            {
                if (s.Equals("standalone", StringComparison.InvariantCultureIgnoreCase))
                {
                    App.StandAlone = true;
                }
            }

            // This field is what OnStartupNextInstance uses, and app.Run blocks here until the WPF
            // application shuts down.
            app = new App();
            app.InitializeComponent();
            app.Run();

            // WinForms must not rely on the return value.
            return false;
        }        

        /// <summary>
        /// Called in the first instance whenever another copy of the program is launched.
        /// </summary>
        protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
        {
            base.OnStartupNextInstance(eventArgs);
            app.Activate();
        }
    }
}
