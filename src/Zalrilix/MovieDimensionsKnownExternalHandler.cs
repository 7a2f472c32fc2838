using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace Zalrilix
{
    // Event handler for the JavaScript MovieDimensionsKnownExternalHandler. Once the player
    // knows the size of the movie, MovieDimensionsKnown is raised and passes the dimensions.
    [ComVisible(true)]
    public class MovieDimensionsKnownExternalHandler : ExternalHandler
    {
        // Backing variable for MovieDimensionsKnown.
        private EventHandler<Zalrilix.MovieDimensionsKnownEventArgs> movieDimensionsKnown;

        public event EventHandler<MovieDimensionsKnownEventArgs> MovieDimensionsKnown
        {
            add
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<MovieDimensionsKnownEventArgs> current = movieDimensionsKnown;
                EventHandler<MovieDimensionsKnownEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.movieDimensionsKnown,
                                                          previous + value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }

            remove
            {
                // Interlocked re-try mechanism. This makes the event handlers thread safe.
                EventHandler<MovieDimensionsKnownEventArgs> current = movieDimensionsKnown;
                EventHandler<MovieDimensionsKnownEventArgs> previous;
                do
                {
                    previous = current;
                    current = Interlocked.CompareExchange(ref this.movieDimensionsKnown,
                                                          previous - value,
                                                          previous);

                    // If a different thread changed the variable in the meantime, we try again.
                }
                while (!ReferenceEquals(current, previous));
            }
        }

        /// <summary>
        /// Called via DispId 0, the default dispatch member.
        /// </summary>
        [DispId(0)]
        public void OnMovieDimensionsKnown(object sender, object e)
        {
            object width = GetProperty("width", e);
            object height = GetProperty("height", e);
            object chromeWidth = GetProperty("chrome_width", e);
            object chromeHeight = GetProperty("chrome_height", e);
            object minWidth = GetProperty("min_width", e);
            object minHeight = GetProperty("min_height", e);

            EventHandler<MovieDimensionsKnownEventArgs> handler = movieDimensionsKnown;
            if (handler != null)
            {
                // Passed in the order the event arguments take: content, chrome, then minimum size.
                handler(this, new MovieDimensionsKnownEventArgs(Convert.ToInt32(width), Convert.ToInt32(height),
                                                                             Convert.ToInt32(chromeWidth), Convert.ToInt32(chromeHeight),
                                                                             Convert.ToInt32(minWidth), Convert.ToInt32(minHeight)));
            }
        }
    }
}
