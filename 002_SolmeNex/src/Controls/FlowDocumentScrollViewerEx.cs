using System.Windows.Controls;

namespace SolmeNex.Controls
{
    /// <summary>A read-only flow document view with scroll bars; the document is set from code.</summary>
    public class FlowDocumentScrollViewerEx : FlowDocumentScrollViewer
    {
        public FlowDocumentScrollViewerEx()
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
        }
    }
}
