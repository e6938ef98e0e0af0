namespace RegressionTool.Components.Controls.Forms
{
    /// <summary>Algorithm of the checksums a comparison detail compares.</summary>
    public enum ChecksumCalculationAlgorithmEnum
    {
        CRC32
    }
}
