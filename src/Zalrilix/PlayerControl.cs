namespace Zalrilix
{
    using System;
    using System.Runtime.InteropServices;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Provides control to a Zalrilix HostPlayerControl inside a Html window.
    /// </summary>
    internal class PlayerControl
    {
        #region Fields

        /// <summary>
        /// Sent as the only argument of get_hosted_player_control in the script that
        /// RetrievePlayerControl builds.
        /// </summary>
        private static readonly int hostedPlayerApiVersion = 1;

        // A reference to the Zalrilix player itself.
        private Object playerControl;

        // A reference to the web browser object for host scripting.
        private HtmlDocument document;

        #endregion

        #region Constructor

        /// <summary>
        /// Until RetrievePlayerControl returns true the player control is null; only calls routed
        /// through InvokeSimpleMethod allow for that, while the properties, Open and TrickPlayLeave
        /// use it directly.
        /// </summary>
        public PlayerControl(HtmlDocument document)
        {
            this.document = document;
        }

        #endregion

        #region Properties

        /// <summary>
        /// The minimum volume level as a value between 0 (mute) and
        /// 100 (full volume).
        /// </summary>
        public Int32 MinVolume
        {
            get 
            {
                // Convert.ToInt32 turns a null property value into 0 and throws on a value it
                // cannot convert; every numeric property here relies on it.
                return Convert.ToInt32(this.GetProperty("volume_min"));
            }
        }

        /// <summary>
        /// The maximum volume level as a value between 0 (mute) and
        /// 100 (full volume).
        /// </summary>
        public Int32 MaxVolume
        {
            get
            {
                return Convert.ToInt32(this.GetProperty("volume_max"));
            }
        }

        /// <summary>
        /// Gets or sets the volume level as a value between 0 (mute) and
        /// 100 (full volume).
        /// </summary>
        public Int32 Volume
        {
            get 
            { 
                return Convert.ToInt32(this.GetProperty("volume"));
            }
            set 
            {
                this.SetProperty("volume", value);
            }
        }

        /// <summary>
        /// Gets or sets whether the player is muted.
        /// </summary>
        public Boolean IsVolumeMuted
        {
            get { return Convert.ToBoolean(this.GetProperty("volume_mute")); }
            set { this.SetProperty("volume_mute", value); }
        }

        /// <summary>
        /// Gets the total duration of the currently playing movie.
        /// </summary>
        public TimeSpan PlayDuration
        {
            // The player reports milliseconds, so 5400000 becomes 1:30:00.
            get { return TimeSpan.FromMilliseconds(Convert.ToInt32(this.GetProperty("play_duration"))); }
        }

        /// <summary>
        /// Some movies have a TrickPlayInterval at which playback should
        /// be divided so that it looks nice when rewinding.
        /// </summary>
        public TimeSpan TrickPlayInterval
        {
            get { return TimeSpan.FromMilliseconds(Convert.ToInt32(this.GetProperty("trick_play_interval"))); }
        }

        /// <summary>
        /// The current rewind position.
        /// </summary>
        public TimeSpan TrickPlayPosition
        {
            get { return TimeSpan.FromMilliseconds(Convert.ToInt32(this.GetProperty("trick_play_position"))); }
            // The cast drops fractions, so 1500.7 ms is sent as 1500; spans over Int32.MaxValue
            // milliseconds, about 24.8 days, do not fit.
            set { this.SetProperty("trick_play_position", (int)value.TotalMilliseconds); }
        }

        /// <summary>
        /// The current position in the movie.
        /// </summary>
        public TimeSpan PlayPosition
        {
            get { return TimeSpan.FromMilliseconds(Convert.ToInt32(this.GetProperty("play_position"))); }
            set { this.SetProperty("play_position", (int)value.TotalMilliseconds);  }
        }

        /// <summary>
        /// Gets the collection of controls for Zalrilix products that are
        /// currently pertinent to the user.
        /// </summary>
        public UserOps UserOps
        {
            // The cast accepts any integer, including values that match no named UserOps member.
            get { return (UserOps)Convert.ToInt32(this.GetProperty("user_ops")); }
        }

        /// <summary>
        /// Gets the current <see cref="PlayState"/>
        /// </summary>
        public PlayState PlayState
        {
            get 
            {
                try
                {
                    // Only a COMException from the current property name leads to the older
                    // "PlayState" name; a failure of that second lookup goes to the caller.
                    return (PlayState)Convert.ToInt32(this.GetProperty("play_state"));
                }
                catch (COMException)
                {
                    // Fallback for older player versions
                    return (PlayState)Convert.ToInt32(this.GetProperty("PlayState"));
                }
            }
        }
        #endregion

        #region Events

        /// <summary>
        /// This event is raised when Direct X has determined the full dimensions
        /// of the movie being viewed.
        /// </summary>
        public event EventHandler<MovieDimensionsKnownEventArgs> MovieDimensionsKnown;

        /// <summary>
        /// This event is raised when a user presses the "Return to browsing 
        /// experience" button.
        /// </summary>
        public event EventHandler<BackToBrowsingEventArgs> BackToBrowsing;

        /// <summary>
        /// This event is raised when the current position in a played movie
        /// changes.
        /// </summary>
        public event EventHandler<PlayTimeChangedEventArgs> PlayTimeChanged;

        /// <summary>
        /// This event is raised when the current rewind/fast forward position
        /// in a played movie changes.
        /// </summary>
        public event EventHandler<TrickPlayTimeChangedEventArgs> TrickPlayTimeChanged;

        /// <summary>
        /// This event is raised when the current play state changes.
        /// </summary>
        public event EventHandler<PlayStateChangedEventArgs> PlayStateChanged;

        /// <summary>
        /// This event is raised when the collection of controls becomes
        /// relevant to current Zalrilix products.
        /// </summary>
        public event EventHandler<UserOpsChangedEventArgs> UserOpsChanged;

        /// <summary>
        /// This event is raised when current volume changes.
        /// </summary>
        public event EventHandler<VolumeChangedEventArgs> VolumeChanged;

        /// <summary>
        /// This event is raised when the current volume mute state
        /// changes.
        /// </summary>
        public event EventHandler<VolumeMuteChangedEventArgs> VolumeMuteChanged;

        /// <summary>
        /// This event is raised when a cookie prompt response is
        /// required for playback. Since ExecuteScript is not allowed
        /// during this event, the user of this class must use a call
        /// to RegisterCookiePromptEvent to register for dialog response
        /// to call functions
        /// </summary>
        public event EventHandler<EventArgs> RegisterCookiePrompt;

        #endregion

        #region Public methods

        /// <summary>
        /// Does nothing unless RegisterCookiePrompt already has a subscriber, so subscribe first.
        /// It uses the page's global MoviePlayer rather than the retrieved control, so it can run
        /// before RetrievePlayerControl. Each call registers another handler object.
        /// </summary>
        public void RegisterCookiePromptEvent()
        {
            if (RegisterCookiePrompt != null)
            {
                RegisterCookiePromptExternalHandler registerCookiePromptExternalHandler =
                        new RegisterCookiePromptExternalHandler();
                registerCookiePromptExternalHandler.RegisterCookiePrompt +=
                    new EventHandler<EventArgs>(registerCookiePromptExternalHandler_RegisterCookiePrompt);

                // DispatchWrapper makes the managed handler marshal as IDispatch, so page script
                // can call into it.
                object dotNetObjectWrapper = new DispatchWrapper(registerCookiePromptExternalHandler);
                Object zalrilixPlayer = ExecuteEval("zalrilix.Silverlight.MoviePlayer;");
                zalrilixPlayer.GetType().InvokeMember(
                    "register_cookieprompt_handler",
                    BindingFlags.InvokeMethod,
                    null,
                    zalrilixPlayer,
                    new object[] { dotNetObjectWrapper });
            }
        }

        /// <summary>
        /// Retrieved the Zalrilix player control from hosted player callback.
        /// </summary>
        /// <returns>
        /// Returns true if the player control was successfully retrieved.
        /// </returns>
        public Boolean RetrievePlayerControl()
        {
            // False only when the eval returns null. The version number is joined into the script
            // text, so the player receives it as a literal.
            this.playerControl = ExecuteEval("zalrilix.Silverlight.MoviePlayer.get_hosted_player_control(" +
                                                hostedPlayerApiVersion + ");"); 

            return (this.playerControl != null);
        }

        /// <summary>
        /// Opens the player with the specified navigation panel and back button.
        /// </summary>
        /// <param name="showNavigationPanel">True to show the navigation bar.</param>
        /// <param name="showControlPanel">True to show the player panel.</param>
        /// <param name="showBackToBrowsing">True to show the back to browsing button.</param>
        public void Open(Boolean showNavigationPanel, Boolean showControlPanel, Boolean showBackToBrowsing)
        {
            // Runs before "open", so the callbacks are set on the player before it starts. Only
            // events that already have subscribers at this point get wired.
            this.HookupPlayerEvents();

            // ToLower is needed because Boolean.ToString gives "True"/"False", which JavaScript
            // would read as identifiers; true becomes "true". The script's last expression, the
            // new object, is the eval result passed to open.
            Object zalrilixOpenParms =
                ExecuteEval(
                    "function openParams() {" +
                          "this.show_navigation_panel = " + showNavigationPanel.ToString().ToLower() + ";" +            
                          "this.show_back_to_browsing = " + showBackToBrowsing.ToString().ToLower() + ";" +            
                          "this.show_player_panel = " + showControlPanel.ToString().ToLower() + ";" +
                    "};" +
                    "new openParams();");
            this.playerControl.GetType().InvokeMember(
                "open",
                BindingFlags.InvokeMethod,
                null,
                this.playerControl,
                new object[] { zalrilixOpenParms });
        }

        private void HookupPlayerEvents()
        {
            // Each block hands the player one wrapped handler that re-raises this class's own
            // event. Handlers added later to an already wired event are still reached, but an
            // event with no subscriber when Open runs is never wired.
            if (this.MovieDimensionsKnown != null)
            {
                MovieDimensionsKnownExternalHandler movieDimensionsKnownExternalHandler =
                    new MovieDimensionsKnownExternalHandler();
                movieDimensionsKnownExternalHandler.MovieDimensionsKnown +=
                    new EventHandler<MovieDimensionsKnownEventArgs>(
                        movieDimensionsKnownExternalHandler_MovieDimensionsKnown);

                object dotNetObjectWrapper = new DispatchWrapper(movieDimensionsKnownExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "movie_dimensions_known",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }

            if (this.BackToBrowsing != null)
            {
                BackToBrowsingExternalHandler backToBrowsingExternalHandler =
                    new BackToBrowsingExternalHandler();
                backToBrowsingExternalHandler.BackToBrowsing +=
                    new EventHandler<BackToBrowsingEventArgs>(backToBrowsingExternalHandler_BackToBrowsing);

                object dotNetObjectWrapper = new DispatchWrapper(backToBrowsingExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "back_to_browsing",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }

            if (this.PlayTimeChanged != null)
            {
                PlayTimeChangedExternalHandler playTimeChangedExternalHandler =
                     new PlayTimeChangedExternalHandler();
                playTimeChangedExternalHandler.PlayTimeChanged +=
                     new EventHandler<PlayTimeChangedEventArgs>(playTimeChangedExternalHandler_PlayTimeChanged);

                object dotNetObjectWrapper = new DispatchWrapper(playTimeChangedExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "play_time_changed",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }

            if (this.TrickPlayTimeChanged != null)
            {
                TrickPlayTimeChangedExternalHandler trickPlayTimeChangedExternalHandler =
                    new TrickPlayTimeChangedExternalHandler();
                trickPlayTimeChangedExternalHandler.TrickPlayTimeChanged +=
                    new EventHandler<TrickPlayTimeChangedEventArgs>(trickPlayTimeChangedExternalHandler_TrickPlayTimeChanged);

                object dotNetObjectWrapper = new DispatchWrapper(trickPlayTimeChangedExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "trick_play_time_changed",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }

            if (this.PlayStateChanged != null)
            {
                PlayStateChangedExternalHandler playStateChangedExternalHandler =
                    new PlayStateChangedExternalHandler();
                playStateChangedExternalHandler.PlayStateChanged +=
                    new EventHandler<PlayStateChangedEventArgs>(playStateChangedHandler_PlayStateChanged);

                object dotNetObjectWrapper = new DispatchWrapper(playStateChangedExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "play_state_changed",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }

            if (this.UserOpsChanged != null)
            {
                UserOpsChangedExternalHandler userOpsChangedExternalHandler =
                   new UserOpsChangedExternalHandler();
                userOpsChangedExternalHandler.UserOpsChanged +=
                    new EventHandler<UserOpsChangedEventArgs>(userOpsChangedExternalHandler_UserOpsChanged);

                object dotNetObjectWrapper = new DispatchWrapper(userOpsChangedExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "user_ops_changed",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }

            if (this.VolumeChanged != null)
            {
                VolumeChangedExternalHandler volumeChangedExternalHandler =
                   new VolumeChangedExternalHandler();
                volumeChangedExternalHandler.VolumeChanged +=
                    new EventHandler<VolumeChangedEventArgs>(volumeChangedExternalHandler_VolumeChanged);

                object dotNetObjectWrapper = new DispatchWrapper(volumeChangedExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "volume_changed",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }

            if (this.VolumeMuteChanged != null)
            {
                VolumeMuteChangedExternalHandler volumeMuteChangedExternalHandler =
                   new VolumeMuteChangedExternalHandler();
                volumeMuteChangedExternalHandler.VolumeMuteChanged +=
                    new EventHandler<VolumeMuteChangedEventArgs>(volumeMuteChangedExternalHandler_VolumeMuteChanged);

                object dotNetObjectWrapper = new DispatchWrapper(volumeMuteChangedExternalHandler);
                this.playerControl.GetType().InvokeMember(
                    "volume_mute_changed",
                    BindingFlags.SetProperty,
                    null,
                    this.playerControl,
                    new object[] { dotNetObjectWrapper });
            }
        }

        /// <summary>
        /// Closes the player and exits fullpage mode.
        /// </summary>
        public void Close()
        {
            // InvokeSimpleMethod swallows any error from close, so the reference is always
            // cleared; afterwards play, pause and trick-play steps do nothing, and the properties
            // need a new RetrievePlayerControl.
            this.InvokeSimpleMethod("close");
            this.playerControl = null;
        }

        /// <summary>
        /// Resumes playback of the current movie.
        /// </summary>
        public void Play()
        {
            this.InvokeSimpleMethod("play");  
        }

        /// <summary>
        /// Pauses playback of the current movie.
        /// </summary>
        public void Pause()
        {
            this.InvokeSimpleMethod("pause");    
        }

        /// <summary>
        /// Disconnects from the DirectX application (such as MCE) displaying
        /// the frames and calls DirectX to enter trickplay mode.
        /// </summary>
        public void TrickPlayEnter()
        {
            this.InvokeSimpleMethod("trick_play_enter");   
        }

        /// <summary>
        /// Tells DirectX to move to the next trickplay position.
        /// </summary>
        public void TrickPlayNext()
        {
            this.InvokeSimpleMethod("trick_play_next"); 
        }

        /// <summary>
        /// Tells DirectX to move to the previous trickplay position.
        /// </summary>
        public void TrickPlayPrevious()
        {
            this.InvokeSimpleMethod("trick_play_previous");  
        }

        /// <summary>
        /// Tells DirectX to leave trickplay mode.
        /// </summary>
        /// <param name="commit">set to true to commit the new trickplay position, false to cancel all position changes.</param>
        public void TrickPlayLeave(Boolean commit)
        {
            // Not routed through InvokeSimpleMethod because it needs an argument; so a null
            // control or a player error reaches the caller.
            this.playerControl.GetType().InvokeMember(
                "trick_play_leave",
                BindingFlags.InvokeMethod,
                null,
                this.playerControl,
                new object[] { commit });
        }

        /// <summary>
        /// Like RegisterCookiePromptEvent, this uses the global MoviePlayer, not the retrieved
        /// control.
        /// </summary>
        public void RegisterCookiePromptReponse(Boolean allow, Boolean persistent)
        {
            Object zalrilixPlayer = ExecuteEval("zalrilix.Silverlight.MoviePlayer;");
            zalrilixPlayer.GetType().InvokeMember(
                "cookieprompt_response",
                BindingFlags.InvokeMethod,
                null,
                zalrilixPlayer,
                new object[] { allow, persistent });
        }

        #endregion

        #region External Event Handlers

        /// <summary>
        /// The forwarders replace the sender with this instance and check for null, since every
        /// subscriber may have left after the hookup.
        /// </summary>
        private void movieDimensionsKnownExternalHandler_MovieDimensionsKnown(
            Object sender, MovieDimensionsKnownEventArgs e)
        {
            if (this.MovieDimensionsKnown != null)
            {
                this.MovieDimensionsKnown(this, e);
            }
        }

        private void backToBrowsingExternalHandler_BackToBrowsing(
            Object sender, BackToBrowsingEventArgs e)
        {
            if (this.BackToBrowsing != null)
            {
                this.BackToBrowsing(this, e);
            }
        }

        private void playTimeChangedExternalHandler_PlayTimeChanged(
            Object sender, PlayTimeChangedEventArgs e)
        {
            if (this.PlayTimeChanged != null)
            {
                this.PlayTimeChanged(this, e);
            }
        }

        private void trickPlayTimeChangedExternalHandler_TrickPlayTimeChanged(
            Object sender, TrickPlayTimeChangedEventArgs e)
        {
            if (this.TrickPlayTimeChanged != null)
            {
                this.TrickPlayTimeChanged(this, e);
            }
        }

        private void playStateChangedHandler_PlayStateChanged(
            Object sender, PlayStateChangedEventArgs e)
        {
            if (this.PlayStateChanged != null)
            {
                this.PlayStateChanged(this, e);
            }
        }

        private void userOpsChangedExternalHandler_UserOpsChanged(
            Object sender, UserOpsChangedEventArgs e)
        {
            if (this.UserOpsChanged != null)
            {
                this.UserOpsChanged(this, e);
            }
        }

        private void registerCookiePromptExternalHandler_RegisterCookiePrompt(
            Object sender, EventArgs e)
        {
            if (this.RegisterCookiePrompt != null)
            {
                this.RegisterCookiePrompt(this, e);
            }
        }

        private void volumeChangedExternalHandler_VolumeChanged(
           Object sender, VolumeChangedEventArgs e)
        {
            if (this.VolumeChanged != null)
            {
                this.VolumeChanged(this, e);
            }
        }

        private void volumeMuteChangedExternalHandler_VolumeMuteChanged(
           Object sender, VolumeMuteChangedEventArgs e)
        {
            if (this.VolumeMuteChanged != null)
            {
                this.VolumeMuteChanged(this, e);
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// A null control makes this a no-op, and every exception is swallowed, so callers get no
        /// sign that a call failed.
        /// </summary>
        private void InvokeSimpleMethod(String methodName)
        {
            try
            {
                if (this.playerControl != null)
                {
                    this.playerControl.GetType().InvokeMember(
                        methodName,
                        BindingFlags.InvokeMethod,
                        null,
                        this.playerControl,
                        new object[] { });
                }
            }
            catch (System.Reflection.TargetInvocationException)
            {
                // Zalrilix has send us an exception. Ignore these since we are already shutting
                // down the player.
            }
            catch (Exception)
            {
                // We want to ignore any exceptions when trying to shutdown after the player is dead.  
                // Since we are already shutting down the existing one, we should just ignore and
                // not throw up a nasty exception. 
            }
        }

        // This will throw a COM exception, meaning the callee can throw
        // If it is a property not in the current version of the control,
        // it can compensate accordingly.
        private Object GetProperty(String propertyName)
        {
            return this.playerControl.GetType().InvokeMember(
                        propertyName,
                        BindingFlags.GetProperty,
                        null,
                        this.playerControl,
                        null);
        }

        private void SetProperty(String propertyName, Object value)
        {
            // The value is passed unconverted; the callers pass Int32 or Boolean values.
            this.playerControl.GetType().InvokeMember(
                        propertyName,
                        BindingFlags.SetProperty,
                        null,
                        this.playerControl,
                        new object[] { value });
        }

        private Object ExecuteEval(String script)
        {
            // Late binding reaches the window's script eval; the result of the script's last
            // expression is returned. The document must have a window.
            return this.document.Window.DomWindow.GetType().InvokeMember(
                "eval",
                BindingFlags.InvokeMethod,
                null,
                this.document.Window.DomWindow,
                new object[] { script });
        }
       
        #endregion
    }
}
