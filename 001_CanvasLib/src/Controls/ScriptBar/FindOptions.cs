/*
 * A two-option flag set for case and whole-word matching; here whole-word is 2, whereas FindFlags
 * uses 0x04.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using XSpreadSheet.Tests;
using XSpreadSheet;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using System.Xml.Serialization;

namespace CanvasLib.Controls.ScriptBar
{
    [Flags]
    public enum FindOptions
    {
        None = 0,
        MatchCase = 1,
        MatchWholeWord = 2
    }



}
