namespace Zalrilix
{
    /// <summary>
    /// The playback states that the player reports, numbered as the script sends them.
    /// </summary>
    public enum PlayState
    {
        Idle = 0,
        Buffering = 1,
        Playing = 2,
        Paused = 3,
        TrickMode = 4,
        MediaEnded = 5
    }
}
