/*
 * Bit flags for find options, each a distinct power of two, so options combine with bitwise OR and
 * None is zero.
 */
using System;

namespace CanvasLib.Controls.ScriptBar
{
    #region FindFlags

    [Flags]
    public enum FindFlags
    {
        None = 0,
        MatchCase = 0x01,
        FindInReverse = 0x02,

        FindWholeWordsOnly = 0x04,

        MatchDiacritics = 0x08,
        MatchKashida = 0x10,
        MatchAlefHamza = 0x20
    }
    #endregion
}
