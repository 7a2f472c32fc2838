/*
 * Feeds each script handler a ScriptObject that carries the fields the page's script would set.
 * Each test then checks that the event the handler raises has those values in the program's types:
 * PlayState and UserOps from numbers, TimeSpan from milliseconds, and an int from a boolean mute
 * flag. The BackToBrowsing test also checks that the handler writes Handled back onto the object
 * it was given. The error test goes through call, which takes an error type string between the
 * sender and the object.
 */
using System;
using Xunit;
using Zalrilix;

namespace HPPelnoRexZalrilix.Tests
{
    /// <summary>
    /// Calls the script handlers as the page's player does: the default member with the sender
    /// and a script object, here a plain object with the same property names.
    /// </summary>
    public class ScriptHandlerTests
    {
        /// <summary>
        /// Stands for the event object that the script passes; null properties are unset.
        /// </summary>
        public class ScriptObject
        {
            /// <summary>
            /// The properties are typed object so that a test can hand in an int, a double or a
            /// bool, and the handler has to convert whatever it gets, as the two time tests do with
            /// 90500 and 2500.0.
            /// </summary>
            public object new_state { get; set; }
            public object new_time { get; set; }
            public object new_volume { get; set; }
            public object new_mute { get; set; }
            public object new_user_ops { get; set; }
            public object handled { get; set; }
            public object width { get; set; }
            public object height { get; set; }
            public object chrome_width { get; set; }
            public object chrome_height { get; set; }
            public object min_width { get; set; }
            public object min_height { get; set; }
            public object status_code { get; set; }
            public object message { get; set; }
        }

        [Fact]
        public void PlayStateChangedPassesTheScriptsState()
        {
            PlayStateChangedExternalHandler handler = new PlayStateChangedExternalHandler();
            PlayState state = PlayState.Idle;
            handler.PlayStateChanged += (sender, e) => state = e.NewState;

            // 5 is MediaEnded's number in PlayState, so the handler maps the script's number
            // straight onto the enum.
            handler.OnPlayStateChanged(null, new ScriptObject { new_state = 5 });

            Assert.Equal(PlayState.MediaEnded, state);
        }

        [Fact]
        public void PlayTimeAndTrickPlayTimeAreMilliseconds()
        {
            PlayTimeChangedExternalHandler playTime = new PlayTimeChangedExternalHandler();
            TrickPlayTimeChangedExternalHandler trickPlayTime = new TrickPlayTimeChangedExternalHandler();
            TimeSpan played = TimeSpan.Zero, tricked = TimeSpan.Zero;
            playTime.PlayTimeChanged += (sender, e) => played = e.NewTime;
            trickPlayTime.TrickPlayTimeChanged += (sender, e) => tricked = e.NewTime;

            // 90500 milliseconds comes out as 90.5 seconds.
            playTime.OnPlayTimeChanged(null, new ScriptObject { new_time = 90500 });
            // Given as the double 2500.0, so a non-integer number must be read as well; it comes
            // out as 2.5 seconds.
            trickPlayTime.OnTrickPlayTimeChanged(null, new ScriptObject { new_time = 2500.0 });

            Assert.Equal(TimeSpan.FromSeconds(90.5), played);
            Assert.Equal(TimeSpan.FromSeconds(2.5), tricked);
        }

        [Fact]
        public void VolumeMuteAndUserOpsPassTheScriptsNumbers()
        {
            VolumeChangedExternalHandler volume = new VolumeChangedExternalHandler();
            VolumeMuteChangedExternalHandler mute = new VolumeMuteChangedExternalHandler();
            UserOpsChangedExternalHandler userOps = new UserOpsChangedExternalHandler();
            int newVolume = -1, newMute = -1;
            UserOps newUserOps = UserOps.None;
            volume.VolumeChanged += (sender, e) => newVolume = e.NewVolume;
            mute.VolumeMuteChanged += (sender, e) => newMute = e.NewMute;
            userOps.UserOpsChanged += (sender, e) => newUserOps = e.NewUserOps;

            volume.OnVolumeChanged(null, new ScriptObject { new_volume = 73 });
            // The mute flag goes in as true and comes out as the int 1.
            mute.OnVolumeMuteChanged(null, new ScriptObject { new_mute = true });
            // 5 is Play (1) plus TrickPlay (4) in the UserOps bitfield.
            userOps.OnUserOpsChanged(null, new ScriptObject { new_user_ops = 5 });

            Assert.Equal(73, newVolume);
            Assert.Equal(1, newMute);
            Assert.Equal(UserOps.Play | UserOps.TrickPlay, newUserOps);
        }

        [Fact]
        public void MovieDimensionsKeepTheirOrder()
        {
            MovieDimensionsKnownExternalHandler handler = new MovieDimensionsKnownExternalHandler();
            MovieDimensionsKnownEventArgs args = null;
            handler.MovieDimensionsKnown += (sender, e) => args = e;

            // All six values differ, so a swapped pair, such as width and height or the two
            // minimums, would fail the comparison below.
            handler.OnMovieDimensionsKnown(null, new ScriptObject { width = 640, height = 360, chrome_width = 660, chrome_height = 420, min_width = 320, min_height = 180 });

            Assert.Equal(new[] { 640, 360, 660, 420, 320, 180 },
                         new[] { args.Width, args.Height, args.ChromeWidth, args.ChromeHeight, args.MinWidth, args.MinHeight });
        }

        [Fact]
        public void BackToBrowsingWritesHandledBackToTheScript()
        {
            BackToBrowsingExternalHandler handler = new BackToBrowsingExternalHandler();
            ScriptObject e = new ScriptObject { handled = false };

            // With no subscriber, handled is left false on the script object.
            handler.OnBackToBrowsing(null, e);
            Assert.Equal(false, e.handled);

            // A subscriber that sets Handled makes the handler write true back onto the same
            // object the script passed.
            handler.BackToBrowsing += (sender, args) => args.Handled = true;
            handler.OnBackToBrowsing(null, e);
            Assert.Equal(true, e.handled);
        }

        [Fact]
        public void ErrorHandlerCalledThroughCallReadsTheInfo()
        {
            ErrorExternalHandler handler = new ErrorExternalHandler();
            Zalrilix.ErrorEventArgs error = null;
            handler.Error += (sender, e) => error = e;

            // The error type arrives as its own argument, ahead of the object that holds
            // status_code and message.
            handler.call(null, "playback", new ScriptObject { status_code = 403, message = "not allowed" });

            Assert.Equal("playback", error.ErrorType);
            Assert.Equal(403, error.StatusCode);
            Assert.Equal("not allowed", error.Message);
        }
    }
}
