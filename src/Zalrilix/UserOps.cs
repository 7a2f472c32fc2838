using System;

namespace Zalrilix
{
    /// <summary>
    /// The operations the player currently allows, as a bitfield; several can be set at once.
    /// </summary>
    [Flags]
    public enum UserOps
    {
        None = 0,
        Play = 1,
        Pause = 2,
        TrickPlay = 4,
        Volume = 8,
        VolumeMute = 16
    }
}
