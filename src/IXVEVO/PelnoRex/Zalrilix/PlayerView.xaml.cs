/*
 * Hosts a full-screen movie player window: a WinForms WebBrowser, embedded through
 * WindowsFormsHost, loads the movie page, and the page's player is driven through MoviePlayer and
 * PlayerControl wrappers. Load checks for Silverlight and its protected-content setting, then
 * either shows an error with OK and Cancel buttons or navigates to the movie location and shows a
 * spinner until moviePlayer_Load brings the browser on screen. Play-state and play-time events
 * from PlayerControl feed the MediaPlate scrubber, times and volume. Mouse and key input on two
 * full-screen input popups fades the controls in, and a five-second timer fades them out.
 * ExitPlayer, run from Closing, takes a snapshot of the picture, resets the shared flags and fades
 * the window out, while OpenBottomControls and ShowOnTopOfPelnorex re-place the popups and keep
 * the window topmost.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IXVEVO.PelnoRex.InfoviewWindow;
using Microsoft.Win32;
using Zalrilix;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using SysIO = System.IO;
using WinControls = System.Windows.Controls;
using System.Windows.Controls;

namespace IXVEVO.PelnoRex.Zalrilix
{
	/// <summary>
	/// Interaction logic for PlayerView.xaml.
	/// </summary>
    public partial class PlayerView : Window
	{
        /// <summary>
        /// Keyboard input record for SendInput, with the type at offset 0 and the keyboard part at
        /// offset 4. The size is fixed at 28 bytes, and Marshal.SizeOf passes that value as cbSize.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 28)]
        public struct INPUT
        {
            [FieldOffset(0)]
            public UInt32 type;
            [FieldOffset(4)]
            public KEYBDINPUT ki;
        }

        public struct KEYBDINPUT
        {
            public UInt16 wVk;
            public UInt16 wScan;
            public UInt32 dwFlags;
            public Int64 time;
            public UInt32 dwExtraInfo;
        }

        private const uint TOPMOST_FLAGS = 0;
        /// <summary>
        /// Passed as the insert-after handle to SetWindowPos, so the window is placed above all
        /// non-topmost windows.
        /// </summary>
        static readonly IntPtr HWND_TOPMOST = new IntPtr(-1);

        const int WS_MAXIMIZE = 0x01000000;
        const int GWL_STYLE = -16;
        const int SC_MAXIMIZE = 0xf030;
        const int SC_RESTORE = 0xf120;

        const int SWP_SHOWWINDOW = 0x0040;
        const int SWP_NOZORDER = 0x0004;
        const int SWP_NOMOVE = 0x0002;
        const int SWP_DRAWFRAME = 0x0020;

        const int SC_MONITORPOWER = 0xF170;

        const int WM_SYSCOMMAND = 0x0112;

        const int MONITOR_ON = -1;
        const int MONITOR_OFF = 2;
        const int MONITOR_STANBY = 1;

        [DllImport("user32.dll", SetLastError = true)]
        static extern uint SendInput(uint nInputs, ref INPUT pInputs, int cbSize);

        /// <summary>
        /// One browser and one host are created in the constructor and reused by every Load until
        /// the window closes and disposes the browser.
        /// </summary>
        private System.Windows.Forms.WebBrowser browser = null;
        private WindowsFormsHost browserHost = null;
        private PlayerControl playerControl = null;

        /// <summary>
        /// Set only after moviePlayer_Load gets the page's player control. ResetState and
        /// ExitPlayer call into playerControl only while this is true.
        /// </summary>
        private bool isPlayerInitialized = false;
        /// <summary>
        /// Becomes true on the first Playing state after a Load. Until then the scrubber ignores
        /// value changes and input does not open the controls.
        /// </summary>
        private bool isPlaybackStarted = false;
        /// <summary>
        /// Set by ExitPlayer and cleared by Load, so late player events and delayed callbacks can
        /// tell that the view has been left.
        /// </summary>
        private bool isClosed = false;
        private bool isLoaded = false;

        /// <summary>
        /// This field is not read or written anywhere in the shown members.
        /// </summary>
        private DateTime lastInput = DateTime.MinValue;
        private System.Windows.Threading.DispatcherTimer noInputTimer = null;

        private TimeSpan playDuration = TimeSpan.Zero;
        private bool isPlayerControlsOpening = false;
        private bool isPlayerControlsOpen = false;

        private System.Windows.Controls.ProgressBar loadingProgress = null;
        private string id = string.Empty;
        /// <summary>
        /// Set just before the code writes the progress itself, so the scrubber handler skips one
        /// change instead of seeking to where playback already is.
        /// </summary>
        private bool ignoreNextProgressValueChange = false;
        private bool isInitialPlayPositionSet = false;

        private System.Windows.Threading.DispatcherTimer retrievePlayerControlTimer = null;
        private MovieDetailView.ExitPlayerViewDelegate exitPlayerViewCallback = null;

        /// <summary>
        /// Set only by the Closing handler. It stops each keep-awake timer started by Load.
        /// </summary>
        internal bool isPermanentlyClosed = false;

        /// <summary>
        /// Mouse position seen at the last hide-timer tick. HandleInput opens the controls only
        /// after the mouse leaves this point, so a hide is not undone by a pointer that has not
        /// moved.
        /// </summary>
        private Point lastPositionOverPlayerControl = new Point();
        private bool isPlayingControlClosing = false;

        private IntPtr HWND_TOP = IntPtr.Zero;
        private MoviePlayer moviePlayer = null;

        /// <summary>
        /// Static, so every PlayerView shares it. IsSilverlightProtectedContentEnabled only ever
        /// sets it to true.
        /// </summary>
        private static bool _issilverlightenabledprotected=false;

        public PlayerView()
		{
            this.InitializeComponent();

			browserHost = new WindowsFormsHost();
			browser = new System.Windows.Forms.WebBrowser();
			browser.ScrollBarsEnabled = false;
            browser.AllowWebBrowserDrop = false;
            browser.IsWebBrowserContextMenuEnabled = false;
            browser.ScriptErrorsSuppressed = true;
			browser.Navigated += new WebBrowserNavigatedEventHandler(browser_Navigated);
			browser.Navigating += new WebBrowserNavigatingEventHandler(browser_Navigating);
			browser.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(browser_DocumentCompleted);
			browser.StatusTextChanged += new EventHandler(browser_StatusTextChanged);

			browserHost.Child = browser;
			BrowserHostGrid.Children.Add(browserHost);

            // Re-places the popups when the main window moves, but only while this view is visible
            // and the controls popup is already open.
            MainView.Instance.LocationChanged += (d, e) =>
            {
                if (this.Visibility == System.Windows.Visibility.Visible)
                {
                    if (PlayerControlsPopup.IsOpen)
                    {
                        OpenBottomControls();
                    }
                }
            };

            Root.SizeChanged += (d, e) =>
            {
                if (this.Visibility == System.Windows.Visibility.Visible)
                {
                    OpenBottomControls();
                }
            };

            // Closing runs the full exit path and disposes the browser. A closed WPF window cannot
            // be shown again, so after this the instance is not reusable.
            this.Closing += (d, e) =>
            {
                isPermanentlyClosed = true;
                ExitPlayer();
                browser.Dispose();
            };

            // Close raises Closing, which runs ExitPlayer before the caller's exit callback runs.
            Exit.Click += (d, e) =>
            {
                this.Close();
                exitPlayerViewCallback();
            };

			this.Loaded += (d, e) =>
			{
				// Loaded can fire more than once. The flag keeps these handlers from being
				// attached twice, which would toggle pause twice per click.
				if (!isLoaded)
				{
					this.MediaPlate.Pause.Click += (sender, args) =>
					{
						// Only Playing and Paused toggle. Clicks in any other state, such as
						// buffering, or before the page's player has loaded, do nothing.
						if (playerControl == null)
						{
							return;
						}
						PlayState currentState = playerControl.PlayState;
						
						if (currentState == PlayState.Playing)
						{
							this.MediaPlate.PauseIcon.Visibility = System.Windows.Visibility.Collapsed;
                            this.MediaPlate.PlayIcon.Visibility = System.Windows.Visibility.Visible;
							playerControl.Pause();
						}
						else if (currentState == PlayState.Paused)
						{
							this.MediaPlate.PauseIcon.Visibility = System.Windows.Visibility.Visible;
						    this.MediaPlate.PlayIcon.Visibility = System.Windows.Visibility.Collapsed;
							playerControl.Play();
						}
					};

					// Pressing on the scrubber puts the player into trick mode and releasing it
					// leaves trick mode. Exceptions are swallowed, including a null playerControl
					// before the page's player loads.
					this.MediaPlate.Scrubber.PreviewMouseLeftButtonDown += (sender, args) =>
					{
						try { playerControl.TrickPlayEnter(); }
						catch { }
					};

					this.MediaPlate.Scrubber.PreviewMouseLeftButtonUp += (sender, args) =>
					{
						try { playerControl.TrickPlayLeave(true); }
						catch { }
					};

					this.MediaPlate.Scrubber.ValueChanged += (sender, args) =>
					{
						try
						{
							// The scrubber value is a fraction of playDuration. For example, with
							// a 1:30:00 movie and a value of 0.5, current and remaining are both
							// 0:45, formatted as hours:minutes, and the player is asked to
							// trick-play to 45 minutes.
							if (isPlaybackStarted)
							{
								if (ignoreNextProgressValueChange)
								{
									ignoreNextProgressValueChange = false;
									return;
								}

								double progress = this.MediaPlate.Scrubber.Value;
								TimeSpan currentTime = TimeSpan.FromMilliseconds(playDuration.TotalMilliseconds * progress);
								TimeSpan timeToGo = playDuration.Subtract(currentTime);

								this.MediaPlate.CurrentTime = string.Format("{0}:{1:D2}", currentTime.Hours, currentTime.Minutes);
								this.MediaPlate.RemainingTime = string.Format("{0}:{1:D2}", timeToGo.Hours, timeToGo.Minutes);

								TimeSpan targetPosition = TimeSpan.FromMilliseconds(this.MediaPlate.Scrubber.Value * playDuration.TotalMilliseconds);
								// The position is not sent while buffering. The displayed times
								// still follow the thumb.
								if (playerControl.PlayState != PlayState.Buffering)
								{
									playerControl.TrickPlayPosition = targetPosition;
								}
							}
						}
						catch { }
					};

					this.MediaPlate.VolumeChanged += (sender, args) =>
					{
						// The volume is truncated to an int. Before the page's player has loaded,
						// the player's own volume is read back once it plays.
						if (playerControl != null)
						{
							playerControl.Volume = (int)this.MediaPlate.Volume;
						}
					};

					this.MediaPlate.VolumeMuteChanged += (sender, args) =>
					{
						if (playerControl != null)
						{
							playerControl.IsVolumeMuted = this.MediaPlate.VolumeMuted;
						}
					};

					isLoaded = true;
				}
			};

            // Both invisible input targets get the same handlers: a move or a key release may open
            // the controls, and a click closes them if they are open.
            PlayerInputTarget.PreviewMouseMove += (d, e) => { HandleInput(); };
            PlayerInputTarget.PreviewKeyUp += (d, e) => { HandleInput(); };
            PlayerInputTarget.PreviewMouseUp += (d, e) => {
                // A click while the controls are fully open hides them. While they are still
                // fading in, isPlayerControlsOpen is false, so the click goes to HandleInput
                // instead.
                if (isPlayerControlsOpen)
                {
                    HidePlayerControls();
                }
                else
                {
                    HandleInput();
                }
            };

            PlayerInputTarget2.PreviewMouseMove += (d, e) => { HandleInput(); };
            PlayerInputTarget2.PreviewKeyUp += (d, e) => { HandleInput(); };
            PlayerInputTarget2.PreviewMouseUp += (d, e) => {
                if (isPlayerControlsOpen)
                {
                    HidePlayerControls();
                }
                else
                {
                    HandleInput();
                }
            };

            noInputTimer = new System.Windows.Threading.DispatcherTimer(); 
            noInputTimer.Interval = TimeSpan.FromMilliseconds(5000);
            // Fires five seconds after the last restart. It hides the controls unless the left
            // button is down, or the mouse is over the MediaPlate or the Exit button and has moved
            // since the previous tick. Otherwise it records the position and waits another
            // interval.
            noInputTimer.Tick += (d, e) => 
            {
                Point newPosition = Mouse.GetPosition(this);
                if (Mouse.LeftButton != MouseButtonState.Pressed
                    && ((!this.MediaPlate.IsMouseOver && !Exit.IsMouseOver) || newPosition == lastPositionOverPlayerControl))
                {
                    lastPositionOverPlayerControl = newPosition;
                    HidePlayerControls();
                }
                else
                {
                    lastPositionOverPlayerControl = Mouse.GetPosition(this);
                    noInputTimer.Start();
                }
            };

            // Re-activating the main window re-places the popups and raises this window again
            // whenever this view is visible.
            MainView.Instance.Activated += (d, e) =>
            {
                if (this.Visibility == System.Windows.Visibility.Visible)
                {
                    OpenBottomControls();
                }
            };
		}

        /// <summary>
        /// Gets or sets whether Silverlight protected content is enabled in the current session.
        /// </summary>
        /// <value><c>true</c> if Silverlight protected content is enabled; otherwise, <c>false</c>.</value>
        public static bool isSilverEnabledProtected
        {
            get
            {
                return _issilverlightenabledprotected;
            }
            set
            {
                _issilverlightenabledprotected = value;
            }
        }

        /// <summary>
        /// Hide Player Controls
        /// </summary>
        private void HidePlayerControls()
        {
            // Ignored while the fade-in is running. The timer or the next input retries later.
            if (!isPlayerControlsOpening)
            {
                isPlayingControlClosing = true;
                noInputTimer.Stop();
                System.Windows.Forms.Cursor.Hide();

                // Clearing the running opacity animation lets the fade-out start from the current
                // opacity rather than fight the previous animation.
                PlayerControlsGrid.BeginAnimation(Grid.OpacityProperty, null);
                DoubleAnimation animation = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(800)));

                // The grid is hidden only if no fade-in began during the 800 ms fade-out.
                // Otherwise the new fade-in owns the visibility.
                animation.Completed += (d, e) =>
                {
                    isPlayingControlClosing = false;
                    if (!isPlayerControlsOpening) PlayerControlsGrid.Visibility = System.Windows.Visibility.Hidden;
                };

                PlayerControlsGrid.BeginAnimation(Grid.OpacityProperty, animation);
                isPlayerControlsOpen = false;
                ShowOnTopOfPelnorex();
            }
        }

        /// <summary>
        /// Returns the view to its pre-playback state: the browser host is moved off-screen, any
        /// open player control is closed, all playback flags are cleared and the three popups are
        /// shut. The host grid stays Visible but off-screen, so the page keeps rendering.
        /// </summary>
        private void ResetState()
        {
            (BrowserHostGrid.RenderTransform as TranslateTransform).X = 10000; // hide away

            if (isPlayerInitialized)
            {
                playerControl.Close();
            }

            isInitialPlayPositionSet = false;
            isPlayerControlsOpen = false;
            isPlayerControlsOpening = false;
            isPlayerInitialized = false;
            isPlaybackStarted = false;
            PlayerInputTargetPopup.IsOpen = false;
            PlayerInputTargetPopup2.IsOpen = false;
            PlayerControlsPopup.IsOpen = false;
            BrowserHostGrid.Visibility = System.Windows.Visibility.Visible;
        }

        public void ExitPlayer()
        {
            Status.Text = string.Empty;
            isClosed = true;
            noInputTimer.Stop();

            Title.Text = string.Empty;
            Status.Text = string.Empty;

            // When a picture is showing, the player is paused and a snapshot of the browser is put
            // into BrowserTransition before ResetState moves the host off-screen. The fade-out
            // then shows a still frame instead of a blank area.
            if (isPlayerInitialized)
            {
                PlayState playState = playerControl.PlayState;
                if (playState == PlayState.Playing || playState == PlayState.Paused)
                {
                    playerControl.Pause();
                    BrowserTransition.Source = ScreenHelper.CaptureBrowserImage(browser);
                    BrowserTransition.Visibility = System.Windows.Visibility.Visible;
                    BrowserTransition.ClearValue(UIElement.OpacityProperty);
                }
            }
            else
            {
                BrowserTransition.Opacity = 0;
            }

            ResetState();

            if (loadingProgress != null)
            {
                loadingProgress.Opacity = 0;
            }

            BrowserHostGrid.Visibility = System.Windows.Visibility.Hidden;

            // The spinner is removed only if it is still in the panel. ShowBrowser may already
            // have taken it out and cleared the field.
            if (LoadingPanel.Children.Contains(loadingProgress))
            {
                LoadingPanel.Children.Remove(loadingProgress);
            }

            // The whole window fades to zero over 600 ms and is hidden once the fade finishes.
            // Load fades it back in.
            DoubleAnimation animation = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(600)));
            animation.Completed += (d, e) =>
            {
                Hide();
                this.Visibility = System.Windows.Visibility.Hidden;
            };

            this.BeginAnimation(Grid.OpacityProperty, animation);
        }

        [DllImport("user32.dll")]
        static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        static extern IntPtr SetActiveWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        [DllImport("user32.dll")]
        static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);


        [DllImport("user32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Moves the window to the top-left of the screen, sizes it to the primary monitor plus 15
        /// pixels in each direction and makes it topmost. Any failure, such as the window having no
        /// presentation source yet, is ignored.
        /// </summary>
        private void ShowOnTopOfPelnorex()
        {
            try
            {
                IntPtr hWnd = ((HwndSource)PresentationSource.FromVisual(this)).Handle;
                SetWindowPos(hWnd, HWND_TOPMOST, 0, 0, 
                    SystemInformation.PrimaryMonitorSize.Width + 15, SystemInformation.PrimaryMonitorSize.Height + 15, SWP_SHOWWINDOW);
            }
            catch { }
        }

        /// <summary>
        /// Show must come first, because the window handle read next exists only once the window
        /// has a presentation source. SetWindowLong then replaces the whole window style with
        /// WS_MAXIMIZE alone.
        /// </summary>
        public void Load(string title, string id, MovieDetailView.ExitPlayerViewDelegate exitPlayerViewCallback)
        {
            this.Show();
            IntPtr hWnd = ((HwndSource)PresentationSource.FromVisual(this)).Handle;
            SetWindowLong(hWnd, GWL_STYLE, WS_MAXIMIZE);
            this.exitPlayerViewCallback = exitPlayerViewCallback;
            isClosed = false;
            // A fresh Load forgets any previous timer and stops the hide timer. The timer restarts
            // on the first Playing state.
            retrievePlayerControlTimer = null;
            noInputTimer.Stop();

            this.id = id;
            AnimationHelper.FadeIn(this);

            ResetState();

            // Three outcomes: no Silverlight gives a status message and an Exit button;
            // Silverlight without protected content gives an error message with OK and Cancel
            // buttons; otherwise the movie page loads.
            if (!IsSilverlightInstalled())
            {
                Title.Text = string.Empty;
                Status.Text = this.FindResource("player_status_silverlight") as string;
                OpenBottomControls();
                AnimationHelper.FadeIn(Exit, 1, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(500));
            }
            else if (!IsSilverlightProtectedContentEnabled())
            {
                
                Title.Text = string.Empty;
                if (!App.StandAlone)
                {
                    SilverlightError.Text = this.FindResource("Silverlight_content_rights") as string;
                }
                else
                {
                    SilverlightError.Text = this.FindResource("Silverlight_content_rights_MediaSmart") as string;
                }
                OpenBottomControls();
                AnimationHelper.FadeIn(SilverlightErrorMessage);
                AnimationHelper.FadeIn(OK_Silverlight);
                AnimationHelper.FadeIn(Cancel_Silverlight);
                

            }
            else
            {
                // Navigating to a blank page first clears the previous movie's page before the new
                // location loads.
                browser.Navigate("about:blank");
                string newLocation = MainView.ZalrilixFramework.GetMovieLocation(id);
                browser.Navigate(newLocation);

                Title.Text = title;
                Status.Text = this.FindResource("player_status_text") as string;

                BrowserTransition.BeginAnimation(Grid.OpacityProperty, null);
                BrowserTransition.Opacity = 0;

                BrowserTransition.Visibility = System.Windows.Visibility.Visible;

                // A new indeterminate spinner is created when none is present. ShowBrowser and
                // ExitPlayer remove it, so each Load normally adds a fresh one.
                if (loadingProgress == null || !LoadingPanel.Children.Contains(loadingProgress))
                {
                    loadingProgress = new WinControls.ProgressBar();
                    loadingProgress.Style = this.FindResource("NoirProgressBar") as Style;
                    loadingProgress.IsIndeterminate = true;

                    LoadingPanel.Children.Add(loadingProgress);
                }

                // Running opacity animations are cleared so that the opacity values set next take
                // effect. The MediaPlate stays invisible until the first Playing state fades it
                // in.
                PlayerControlsGrid.BeginAnimation(Grid.OpacityProperty, null);
                this.MediaPlate.BeginAnimation(Grid.OpacityProperty, null);
                this.MediaPlate.Opacity = 0;
                this.MediaPlate.Progress = 0;
                this.MediaPlate.CurrentTime = "";
                this.MediaPlate.RemainingTime = "";
                PlayerControlsGrid.Opacity = 1;
                OpenBottomControls();

                // Raises the window again one second later, after the page has started loading.
                AnimationHelper.Delay(TimeSpan.FromSeconds(1), () =>
                {
                    ShowOnTopOfPelnorex();
                });

                AnimationHelper.FadeIn(Exit, 1, TimeSpan.FromMilliseconds(500), TimeSpan.FromMilliseconds(500));

                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = TimeSpan.FromMinutes(1.0);

                timer.Tick += (d, e) =>
                    {
                        if (isPermanentlyClosed)
                        {
                            timer.Stop();
                        }
                        else
                        {
                            // This keep-awake timer sends one synthetic key press, down then up,
                            // a minute until the window starts closing. Each Load that reaches
                            // this branch starts another such timer, and each stops only once
                            // isPermanentlyClosed is set.
                            IntPtr hWnd2 = ((HwndSource)PresentationSource.FromVisual(this)).Handle;
                            INPUT input = new INPUT();
                            input.type = 1;//INPUT_KEYBOARD
                            input.ki.wScan = 0;
                            input.ki.time = 0;
                            input.ki.dwFlags = 0;
                            input.ki.dwExtraInfo = 0;
                            // The key code 38 is sent as-is. The up event reuses the same record
                            // with only dwFlags changed.
                            input.ki.wVk = 38;
                            SendInput(1, ref input, Marshal.SizeOf(input));
                            input.ki.dwFlags = 2;//KEYEVENTF_KEYUP
                            SendInput(1, ref input, Marshal.SizeOf(input));
                        }
                    };

                timer.Start();
            }
        }

        /// <summary>
        /// Gets if Silverlight is installed
        /// </summary>
        private static bool IsSilverlightInstalled()
        {
            // Returns true if any folder under Program Files\Microsoft Silverlight has a name
            // whose first character sorts after '2'. For example, "5.1.50918.0" qualifies and
            // "2.0" does not. A missing folder throws, the exception is caught, and the result is
            // false.
            bool isInstalled = false;
            try
            {
                SysIO.DirectoryInfo parentDir = new SysIO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "/Microsoft Silverlight");
                SysIO.DirectoryInfo[] directories = parentDir.GetDirectories();
                foreach (SysIO.DirectoryInfo directory in directories)
                {
                    if (directory.Name.Length > 0)
                    {
                        if (directory.Name[0] > '2')
                        {
                            isInstalled = true;
                        }
                    }
                }
            }
            catch
            {
            }

            return isInstalled;
        }

        /// <summary>
        /// Returns true if Silverlight DRM is enabled
        /// </summary>
        /// <returns></returns>
        private static bool IsSilverlightProtectedContentEnabled()
        {
            // Reads the DRMEnabled value under HKCU\Software\Microsoft\Silverlight, with -1 used
            // when the value or key is absent. Only a value of exactly 1 sets the shared flag.
            // Because this method never sets the flag back to false, a true from an earlier call
            // is returned again even if the value has since changed.
            RegistryKey[] rksCommon = new RegistryKey[1];
            rksCommon[0] = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Silverlight");

            int isDRMEnabled = -1;
            if (rksCommon[0] != null)
            {
                isDRMEnabled = (int)rksCommon[0].GetValue("DRMEnabled", -1);
                bool isValidKey = (rksCommon[0] != null && isDRMEnabled == 1);

                if (isValidKey == true)
                {
                    isSilverEnabledProtected = true;
                }
            }

            return isSilverEnabledProtected;
        }
        
        /// <summary>
        /// Opens the controls only when all of these hold: playback has started, no fade-out is
        /// running, the mouse has moved from the recorded point and the left button is up. If the
        /// controls are already open or opening, the five-second hide countdown restarts instead.
        /// </summary>
        private void HandleInput()
        {
            Point newPosition = Mouse.GetPosition(this);

            if (isPlaybackStarted && !isPlayingControlClosing
                && (newPosition != lastPositionOverPlayerControl
                && Mouse.LeftButton != MouseButtonState.Pressed))
            {
                if (!isPlayerControlsOpen && !isPlayerControlsOpening)
                {
                    System.Windows.Forms.Cursor.Show();
                    noInputTimer.Start();
                    // Marks the open in progress so that HidePlayerControls leaves the 400 ms
                    // fade-in alone. isPlayerControlsOpen becomes true only when the fade
                    // finishes.
                    isPlayerControlsOpening = true;

                    PlayerControlsGrid.Visibility = System.Windows.Visibility.Visible;
                    PlayerControlsGrid.BeginAnimation(Grid.OpacityProperty, null);
                    DoubleAnimation animation = new DoubleAnimation(1, new Duration(TimeSpan.FromMilliseconds(400)));

                    animation.Completed += (d, e) =>
                    {
                        isPlayerControlsOpening = false;
                        isPlayerControlsOpen = true;
                    };

                    PlayerControlsGrid.BeginAnimation(Grid.OpacityProperty, animation);
                }
                else
                {
                    noInputTimer.Stop();
                    noInputTimer.Start();
                }
            }
        }

        /// <summary>
        /// Does nothing after ExitPlayer. Otherwise it stretches both input popups to the primary
        /// monitor size and places the controls popup near the bottom of the screen. Each popup's
        /// IsOpen is cleared to its default false and then set to true, so it reopens at the new
        /// placement.
        /// </summary>
        private void OpenBottomControls()
        {
            if (!isClosed)
            {

                PlayerInputTargetPopup.Width = SystemInformation.PrimaryMonitorSize.Width;
                PlayerInputTargetPopup.Height = SystemInformation.PrimaryMonitorSize.Height;
                PlayerInputTargetPopup.VerticalOffset = 100;
                PlayerInputTargetPopup.PlacementTarget = this;
                PlayerInputTargetPopup.Placement = PlacementMode.Absolute;
                PlayerInputTargetPopup.ClearValue(Popup.IsOpenProperty);
                PlayerInputTargetPopup.IsOpen = true;

                PlayerInputTargetPopup2.Width = SystemInformation.PrimaryMonitorSize.Width;
                PlayerInputTargetPopup2.Height = SystemInformation.PrimaryMonitorSize.Height;
                PlayerInputTargetPopup2.PlacementTarget = this;
                PlayerInputTargetPopup2.VerticalOffset = 500;
                PlayerInputTargetPopup2.Placement = PlacementMode.Absolute;
                PlayerInputTargetPopup2.ClearValue(Popup.IsOpenProperty);
                PlayerInputTargetPopup2.IsOpen = true;

                // Device scale of the main window. For 1920x1080 pixels at scale 1.25 the controls
                // are 1920/1.25-66 = 1470 units wide and sit at 1080/1.25-81-10 = 773 units. At
                // scale 1 they sit at 1080-81-30 = 969 units.
                Matrix DPI = PresentationSource.FromVisual(System.Windows.Application.Current.MainWindow).CompositionTarget.TransformToDevice;
                double _dpi = DPI.M22; 
 
                PlayerControlsPopup.Width = SystemInformation.PrimaryMonitorSize.Width * (1 / _dpi) - 66;
                MediaPlate.Width = SystemInformation.PrimaryMonitorSize.Width;
                
                PlayerControlsPopup.PlacementTarget = this;
                PlayerControlsPopup.Placement = PlacementMode.Absolute;
                PlayerControlsPopup.VerticalOffset = SystemInformation.PrimaryMonitorSize.Height * (1 / _dpi) - 81;
                
                if (_dpi == 1)
                {
                    ControlsViewbox.MaxHeight = 85;
                    PlayerControlsPopup.VerticalOffset = PlayerControlsPopup.VerticalOffset - 30;
                }
                else
                {
                    ControlsViewbox.MaxHeight = 75;
                    PlayerControlsPopup.VerticalOffset = PlayerControlsPopup.VerticalOffset - 10;
                }

                PlayerControlsPopup.ClearValue(Popup.IsOpenProperty);
                PlayerControlsPopup.IsOpen = true;

                // The error popup is placed at fixed fractions of the scaled screen size, but only
                // while protected content is not enabled.
                if (!isSilverEnabledProtected)
                {
                    SilverlightErrorControls.VerticalOffset = SystemInformation.PrimaryMonitorSize.Height * (1 / _dpi) * 0.6990740740740741;
                    SilverlightErrorControls.HorizontalOffset = SystemInformation.PrimaryMonitorSize.Width * (1 / _dpi) * 0.5507812500000000;
                    SilverlightErrorControls.PlacementTarget = this;
                    SilverlightErrorControls.Placement = PlacementMode.Absolute;
                    SilverlightErrorControls.ClearValue(Popup.IsOpenProperty);
                    SilverlightErrorControls.IsOpen = true;
                }
 
                ShowOnTopOfPelnorex();
            }
        }

        #region Event handlers
        /// <summary>
        /// Each completed document gets a new MoviePlayer over the current document. Its events are
        /// attached only when RetrieveMoviePlayer finds the page's player.
        /// </summary>
        private void browser_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			moviePlayer = new MoviePlayer(browser.Document);
			if (moviePlayer.RetrieveMoviePlayer())
			{
				moviePlayer.Load += new EventHandler(moviePlayer_Load);
				moviePlayer.Error += new EventHandler<ErrorEventArgs>(moviePlayer_Error);
				moviePlayer.CookiePrompt += new EventHandler(moviePlayer_CookiePrompt);
				moviePlayer.HookupMoviePlayerEvents();
			}
            ShowOnTopOfPelnorex();
		}

		private void browser_Navigating(object sender, WebBrowserNavigatingEventArgs e)
		{
		}

		private void browser_StatusTextChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Always accepts the page's cookie prompt and passes on the main view's remember-me
		/// setting.
		/// </summary>
		private void moviePlayer_CookiePrompt(object sender, EventArgs e)
		{
			moviePlayer.CookiePromptResponse(true, MainView.Instance.isRemeberMe);
            ShowOnTopOfPelnorex();
        }

		/// <summary>
		/// On a player error the browser is still brought on screen, so the page itself shows what
		/// happened.
		/// </summary>
		private void moviePlayer_Error(object sender, ErrorEventArgs e)
		{
			ShowBrowser();
		}

		private void moviePlayer_Load(object sender, EventArgs e)
		{
			try
			{
				// The handlers are attached before RetrievePlayerControl runs. isPlayerInitialized
				// is set only if the control was found and opened, but the browser is shown one
				// second later either way.
				playerControl = new PlayerControl(browser.Document);
				playerControl.PlayStateChanged += new EventHandler<PlayStateChangedEventArgs>(playerControl_PlayStateChanged);
				playerControl.PlayTimeChanged += new EventHandler<PlayTimeChangedEventArgs>(playerControl_PlayTimeChanged);
				if (playerControl.RetrievePlayerControl())
				{
					playerControl.Open(false, false, false);
					isPlayerInitialized = true;
				}
                ShowOnTopOfPelnorex();
                AnimationHelper.Delay(
                    TimeSpan.FromMilliseconds(1000), 
                    () => { ShowBrowser(); });
			}
			catch { }
		}

		private void browser_Navigated(object sender, WebBrowserNavigatedEventArgs e)
		{
		}

		private void playerControl_PlayTimeChanged(object sender, PlayTimeChangedEventArgs e)
		{
			try
			{
				// Times are formatted as hours:minutes. For example, a NewTime of 1:05:30 in a
				// 2:00:00 movie shows "1:05" and "0:54".
				TimeSpan timeToGo = playDuration.Subtract(e.NewTime);

				this.MediaPlate.CurrentTime = string.Format("{0}:{1:D2}", e.NewTime.Hours, e.NewTime.Minutes);
				this.MediaPlate.RemainingTime = string.Format("{0}:{1:D2}", timeToGo.Hours, timeToGo.Minutes);

				// While this flag is false, every time update moves the progress bar. The ignore
				// flag keeps that write from being taken as a user seek.
				if (!isInitialPlayPositionSet)
				{
					ignoreNextProgressValueChange = true;
					this.MediaPlate.Progress = e.NewTime.TotalMilliseconds / playDuration.TotalMilliseconds;
				}
			}
			catch { }
		}

		private void playerControl_PlayStateChanged(object sender, PlayStateChangedEventArgs e)
		{
			// The end of the media closes the window. Closing then runs ExitPlayer and disposes
			// the browser.
			if (e.NewState == PlayState.MediaEnded)
			{
				System.Windows.Forms.Cursor.Show();
				Close();
			}

            // After playback has started and while connected, buffering disables the scrubber.
            // Playing or Paused re-enables it, except right after trick mode, where lastPlayState
            // still holds TrickMode.
            if (isPlaybackStarted && ConnectionHelper.IsConnected)
            {
                if (e.NewState == PlayState.Buffering)
                {
                    this.MediaPlate.Scrubber.IsEnabled = false;
                }
                else if ((e.NewState == PlayState.Playing || e.NewState == PlayState.Paused) && lastPlayState != PlayState.TrickMode)
                {
                    this.MediaPlate.Scrubber.IsEnabled = true;
                }
            }

			if (e.NewState == PlayState.Playing)
			{				
				// The first Playing state after a Load sets up the controls. If the view was
				// already left, the player that started late is paused instead.
				if (!isPlaybackStarted)
				{
					if (isClosed)
					{
						playerControl.Pause();
					}
					else
					{
						this.MediaPlate.Scrubber.IsEnabled = true;
						isPlaybackStarted = true;
						// The duration is read once here. Every later time and progress
						// calculation divides by it.
						playDuration = playerControl.PlayDuration;
						this.MediaPlate.VolumeMuted = playerControl.IsVolumeMuted;
						this.MediaPlate.Volume = playerControl.Volume;
                        noInputTimer.Start();

						AnimationHelper.FadeIn(this.MediaPlate);
					}
				}
            }

            // Recorded last so that the trick-mode check above sees the state from before this
            // change.
            lastPlayState = e.NewState;
		}
		#endregion

		/// <summary>
		/// Brings the browser host from its off-screen position back to X = 0, collapses the
		/// transition image and drops the spinner. Nothing happens if the view was left in the
		/// meantime.
		/// </summary>
		private void ShowBrowser()
		{
			if (isClosed)
			{
			}
			else
			{
				BrowserTransition.Opacity = 0;
				BrowserTransition.Visibility = System.Windows.Visibility.Visible;
				(BrowserHostGrid.RenderTransform as TranslateTransform).X = 0;
				
				BrowserTransition.Visibility = System.Windows.Visibility.Collapsed;
				LoadingPanel.Children.Remove(loadingProgress);
				loadingProgress = null;
				OpenBottomControls();
			}
		}

        private PlayState lastPlayState = PlayState.Idle;

        private void OK_Silverlight_Click(object sender, RoutedEventArgs e)
        {
            string newerPath=null;
            
            SilverlightErrorMessage.Opacity = 0;
            SilverlightError.Visibility = System.Windows.Visibility.Hidden;
            OK_Silverlight.Opacity = 0;
            Cancel_Silverlight.Opacity = 0;
            SilverlightErrorControls.IsOpen = false;
            this.InvalidateVisual();
            (MainView.Instance).InvalidateVisual();

            try
            {
                // Picks the highest version folder by removing the dots and cutting or
                // zero-padding each name to the digit count of the current best, then comparing as
                // integers. For example, with "4.0.5" as the best (405), "5.1.10411.0" becomes 511
                // and wins. A name that is not numeric throws, which ends the loop and keeps the
                // best found so far.
                SysIO.DirectoryInfo parentDir = new SysIO.DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + "/Microsoft Silverlight");
                SysIO.DirectoryInfo[] directories = parentDir.GetDirectories();
                foreach (SysIO.DirectoryInfo directory in directories)
                {
                    if (directory.FullName.Length > 0 )
                    {
                        if (newerPath != null)
                        {
                            string subString = directory.Name;
                            subString = subString.Replace(".", "");
                            int len = newerPath.Replace(".", "").Length;
                           
                            if (subString.Length > len)
                            {
                                subString = subString.Remove(len);
                            }
                            else if (subString.Length < len)
                            {
                                int numOfZeroes = len - subString.Length;
                                for (int j = 0; j < numOfZeroes; j++)
                                {
                                    subString = subString.Insert(subString.Length, "0");
                                }
                            }
                            int subStringInt = Convert.ToInt32(subString);
                            if (subStringInt > Convert.ToInt32(newerPath.Replace(".", "")))
                            {
                                //Included to get the latest Silverlight Version in the folder
                                newerPath = directory.Name;
                            }
                        }
                        else
                        {
                            newerPath = directory.Name;
                        }
                            
                    }
                }
            }
            catch (Exception ex)
            {
                ex.ToString();
            }
            
            //Opens the latest Silverlight Content Right Settings Version in the folder
            try
            {
                // Runs that version's configuration tool with -promptDRM. If no folder was found,
                // the path has an empty version segment, and a failed start is caught.
                string silverlightPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles) + @"\Microsoft Silverlight\" + newerPath + @"\Silverlight.Configuration.exe";
                Process p = new Process()
                {
                    StartInfo = { FileName = silverlightPath, Arguments = "-promptDRM", UseShellExecute = false }
                };
                p.Start();
            }
            catch (Exception ke)
            {
                ke.ToString();
            }
                
            finally
            {
                // The finally block always runs, so the window closes and the callback runs
                // whether or not the tool started. When not standalone, an external program is
                // also started with "minimize".
                if (!App.StandAlone)
                {
                    try
                    {
                        Process p2 = new Process()
                        {
                            StartInfo = { FileName = @"C:\Program Files (x86)\MellaDor\PelnoRex\SmartCenter 2.0\SmartCenter.exe", Arguments = "minimize", UseShellExecute = false }
                        };
                        p2.Start();
                    }
                    catch (Exception ke)
                    {
                        ke.ToString();
                    }
                }

                Close();
                exitPlayerViewCallback();
            } 
        }

        /// <summary>
        /// Hides the error prompt and leaves the player without opening any settings.
        /// </summary>
        private void Cancel_Silverlight_Click(object sender, RoutedEventArgs e)
        {
                SilverlightErrorMessage.Opacity = 0;
                OK_Silverlight.Opacity = 0;
                Cancel_Silverlight.Opacity = 0;
                SilverlightErrorControls.IsOpen = false;
                Close();
                exitPlayerViewCallback();
        }
	}
}
