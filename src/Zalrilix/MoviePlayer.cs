/*
 * Links a script player object in a hosted web page to .NET events. RetrieveMoviePlayer evaluates
 * script in the page to get the player, and must succeed before HookupMoviePlayerEvents or
 * CookiePromptResponse, which call the player's methods by late binding. For each of Load, Error
 * and CookiePrompt that already has a subscriber, a COM-visible handler is wrapped for IDispatch
 * and registered with the player. Its callbacks are then raised again from this object.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    public class MoviePlayer
    {
        object moviePlayer;

        HtmlDocument document;

        public event EventHandler Load;
        public event EventHandler<ErrorEventArgs> Error;
        public event EventHandler CookiePrompt;

        public MoviePlayer(HtmlDocument document)
        {
            this.document = document;
        }

        public bool RetrieveMoviePlayer()
        {
            // False when the expression evaluates to nothing; the later calls then have no player
            // to invoke.
            this.moviePlayer = ExecuteEval("zalrilix.Silverlight.MoviePlayer;");

            return (this.moviePlayer != null);
        }

        /// <summary>
        /// eval is invoked by reflection on the DOM window's COM object, so the script runs in the
        /// page's global scope and its value comes back as an object.
        /// </summary>
        private object ExecuteEval(string script)
        {
            // Exceuting JavaScript in the context of the HTML provided in the WebBrowser's Document property.
            return this.document.Window.DomWindow.GetType().InvokeMember("eval", BindingFlags.InvokeMethod, null, document.Window.DomWindow, new object[] { script });
        }

        public void HookupMoviePlayerEvents()
        {
            // Only events that have subscribers at this moment are registered; handlers added
            // afterwards get no player callbacks.
            if (Load != null)
            {
                // Register our event handler with Silverlight Movie Player.
                LoadExternalHandler loadWrapper = new LoadExternalHandler();
                loadWrapper.Load += new EventHandler(loadExternalHandler_Load);

                // DispatchWrapper makes the handler marshal as an IDispatch interface that the
                // page's script can invoke.
                object dispLoadWrapper = new DispatchWrapper(loadWrapper);
                this.moviePlayer.GetType().InvokeMember("register_onload_handler", BindingFlags.InvokeMethod, null, this.moviePlayer, new object[] { dispLoadWrapper }); 
            }

            if (Error != null)
            {
                ErrorExternalHandler errorWrapper = new ErrorExternalHandler();
                errorWrapper.Error += new EventHandler<ErrorEventArgs>(errorExternalHandler_Error);

                object dispErrorWrapper = new DispatchWrapper(errorWrapper);
                this.moviePlayer.GetType().InvokeMember("register_error_handler", BindingFlags.InvokeMethod, null, this.moviePlayer, new object[] { dispErrorWrapper }); 
            }

            if (CookiePrompt != null)
            {
                CookiePromptExternalHandler cookieWrapper = new CookiePromptExternalHandler();
                cookieWrapper.CookiePrompt += new EventHandler(cookiePromptExternalHandler_CookiePrompt);

                object dispCookieWrapper = new DispatchWrapper(cookieWrapper);
                this.moviePlayer.GetType().InvokeMember("register_cookieprompt_handler", BindingFlags.InvokeMethod, null, this.moviePlayer, new object[] { dispCookieWrapper }); 
            }
        }

        public void CookiePromptResponse(bool allow, bool persistent)
        {
            this.moviePlayer.GetType().InvokeMember("cookieprompt_response", BindingFlags.InvokeMethod, null, this.moviePlayer, new object[] { allow, persistent });
        }

        /// <summary>
        /// Raised again with this MoviePlayer as the sender, so subscribers never see the wrapper
        /// objects.
        /// </summary>
        void cookiePromptExternalHandler_CookiePrompt(object sender, EventArgs e)
        {
            if (CookiePrompt != null)
            {
                CookiePrompt(this, e);
            }
        }

        void errorExternalHandler_Error(object sender, ErrorEventArgs e)
        {
            if (Error != null)
            {
                Error(this, e);
            }
        }

        void loadExternalHandler_Load(object sender, EventArgs e)
        {
            if (Load != null)
            {
                Load(this, e);
            }
        }
    }
}
