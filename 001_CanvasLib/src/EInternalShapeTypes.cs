namespace CanvasLib
{
    /// <summary>
    /// Names the monitoring views give workflow kinds that the catalogue knows under another name.
    /// </summary>
    public static class EInternalShapeTypes
    {
        /// <summary>
        /// An XSLT task that extracts on request.
        /// </summary>
        public const EShapeTypes.SubType WXSLTExtractTask = EShapeTypes.SubType.xTask_Request;
    }
}
