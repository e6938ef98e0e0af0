/*
 * Names the export, import and publish modes, with Export being zero and the default.
 */
namespace SolmeNex.Forms.Export
{
    public enum Mode
    {
        Export,
        ManualExport,
        ManualMultiExport,
        MultiExport,
        Import,
        Publish,
    }
}
