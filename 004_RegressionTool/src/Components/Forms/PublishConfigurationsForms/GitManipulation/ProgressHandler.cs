namespace RegressionTool.Components.Forms.PublishConfigurationsForms.GitManipulation
{
    /// <summary>Told the done part (0 to 1) of a transfer with a remote; returning false stops it.</summary>
    public delegate bool ProgressHandler(double progress);
}
