using System;
using System.Linq;

namespace Zalrilix
{
    /// <summary>
    /// Event arguments used for OnMovieDimensionsKnownEvents.
    /// </summary>
    public class MovieDimensionsKnownEventArgs : EventArgs
    {
        /// <summary>
        /// Backing variable for Width.
        /// </summary>
        private int width;

        /// <summary>
        /// Backing variable for Height.
        /// </summary>
        private int height;

        /// <summary>
        /// Backing variable for ChromeWidth.
        /// </summary>
        private int chromeWidth;

        /// <summary>
        /// Backing variable for ChromeHeight.
        /// </summary>
        private int chromeHeight;

        /// <summary>
        /// Backing variable for MinWidth.
        /// </summary>
        private int minWidth;

        /// <summary>
        /// Backing variable for MinHeight.
        /// </summary>
        private int minHeight;

        /// <summary>
        /// Gets the width of the Zalrilix video content.
        /// </summary>
        /// <value>
        /// The width of the Zalrilix video content.
        /// </value>
        public int Width
        {
            get
            {
                return width;
            }

            // Only the constructor sets Width, so the instance cannot change after it is raised to
            // handlers.
            private set
            {
                width = value;
            }
        }

        /// <summary>
        /// Gets the height of the Zalrilix video content.
        /// </summary>
        /// <value>
        /// The height of the Zalrilix video content.
        /// </value>
        public int Height
        {
            get
            {
                return height;
            }

            private set
            {
                height = value;
            }
        }

        /// <summary>
        /// Gets the width of the Zalrilix video player from one side to the other,
        /// when present on screen.
        /// </summary>
        /// <value>
        /// The width of the Zalrilix video player from one side to the other, when
        /// the video player is present on screen.
        /// </value>
        public int ChromeWidth
        {
            get
            {
                return chromeWidth;
            }

            // ChromeWidth is kept apart from Width, and neither is derived from the other here.
            private set
            {
                chromeWidth = value;
            }
        }

        /// <summary>
        /// Gets the height of the Zalrilix video player from top to bottom,
        /// when present on screen.
        /// </summary>
        /// <value>
        /// The height of the Zalrilix video player from top to bottom, when
        /// the video player is present on screen.
        /// </value>
        public int ChromeHeight
        {
            get
            {
                return chromeHeight;
            }

            private set
            {
                chromeHeight = value;
            }
        }

        /// <summary>
        /// Gets the minimum width that should be used for preserving the aspect 
        /// ratio of the Zalrilix content.
        /// </summary>
        /// <value>
        /// The minimum width that is used for preserving the aspect ratio of the
        /// Zalrilix content.
        /// </value>
        public int MinWidth
        {
            get
            {
                return minWidth;
            }

            // MinWidth is stored independently of Width and Height. To keep the ratio of 640 by
            // 360 content, both minimums would scale together, for example 320 by 180.
            private set
            {
                minWidth = value;
            }
        }

        /// <summary>
        /// Gets the minimum height that should be used for preserving the aspect 
        /// ratio of the Zalrilix content.
        /// </summary>
        /// <value>
        /// The minimum height that is used for preserving the aspect ratio of the
        /// Zalrilix content.
        /// </value>
        public int MinHeight
        {
            get
            {
                return minHeight;
            }

            private set
            {
                minHeight = value;
            }
        }

        /// <summary>
        /// Six ints of one type come in a fixed order: content size, then chrome size, then minimum
        /// size. Swapping two still compiles, so callers must keep this order.
        /// </summary>
        public MovieDimensionsKnownEventArgs(int width, int height,
                                             int chromeWidth, int chromeHeight,
                                             int minWidth, int minHeight)
        {
            // Values are stored as given. Zero and negative sizes are accepted, and nothing checks
            // that MinWidth and MinHeight match the content's aspect ratio.
            Width = width;
            Height = height;
            ChromeWidth = chromeWidth;
            ChromeHeight = chromeHeight;
            MinWidth = minWidth;
            MinHeight = minHeight;
        }
    }
}
