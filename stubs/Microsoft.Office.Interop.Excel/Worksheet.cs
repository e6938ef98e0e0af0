// Stand-in for the Excel host program reached through Office Interop, which is not rebuilt here:
// one worksheet.
namespace Microsoft.Office.Interop.Excel
{
    public class Worksheet
    {
        public Range UsedRange { get; } = new Range();
    }
}
