using System.Collections.Generic;
using System.IO;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;

namespace RegressionTool.Editors.TestCaseTemplates.PythonTransform
{
    /// <summary>
    /// One expected result of a Python transform: the output files (by mask) and either the
    /// checksum they must have or the baseline file they are compared with.
    /// </summary>
    public class ComparisonRecord : NotifyPropertyChangedHelper
    {
        private string fileMask;
        private ChecksumCalculationAlgorithmEnum checksumAlgorithm = ChecksumCalculationAlgorithmEnum.CRC32;
        private string checksum;
        private DataFile baselineFile;
        private string matchingDefinition;
        private IEnumerable<string> xPathsToCompare;

        public string FileMask { get => fileMask; set { fileMask = value; NotifyPropertyChanged(nameof(FileMask)); } }
        public ChecksumCalculationAlgorithmEnum ChecksumAlgorithm { get => checksumAlgorithm; set { checksumAlgorithm = value; NotifyPropertyChanged(nameof(ChecksumAlgorithm)); } }
        public string Checksum { get => checksum; set { checksum = value; NotifyPropertyChanged(nameof(Checksum)); } }
        public DataFile BaselineFile { get => baselineFile; set { baselineFile = value; NotifyPropertyChanged(nameof(BaselineFile)); } }
        public string MatchingDefinition { get => matchingDefinition; set { matchingDefinition = value; NotifyPropertyChanged(nameof(MatchingDefinition)); } }
        public IEnumerable<string> XPathsToCompare { get => xPathsToCompare; set { xPathsToCompare = value; NotifyPropertyChanged(nameof(XPathsToCompare)); } }

        /// <summary>Sets the checksum to the file's CRC-32, as eight hexadecimal digits.</summary>
        public void CalculateChecksumFromFile(FileInfo file)
        {
            var crc = new Crc32();
            crc.ComputeChecksum(File.ReadAllBytes(file.FullName));
            ChecksumAlgorithm = ChecksumCalculationAlgorithmEnum.CRC32;
            Checksum = crc.GetResult().ToString("X8");
        }

        /// <summary>
        /// The comparison of the files the processing step writes under the mask, with the
        /// checksum or with the baseline file, by the given policy.
        /// </summary>
        public ComparisonDetail BuildComparisonDetail(ComparisonPolicyEnum policy)
        {
            var detail = new ComparisonDetail(FileMask, FileTypeEnum.Raw, FileSourceEnum.ProcessingStep, FileMask,
                FileTypeEnum.Raw, FileSourceEnum.Baseline, BaselineFile?.Name, MatchingDefinition, XPathsToCompare, false)
            {
                Policy = policy
            };
            if (policy == ComparisonPolicyEnum.COMPARE_CHECKSUMS)
            {
                detail.ChecksumAlgorithm = ChecksumAlgorithm;
                detail.TargetChecksum = Checksum;
            }
            return detail;
        }
    }
}
