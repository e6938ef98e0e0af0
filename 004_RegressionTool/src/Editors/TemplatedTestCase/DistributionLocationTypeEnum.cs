/*
 * Distribution location kinds; Folder is the only member, value zero.
 */
namespace RegressionTool.Editors.TemplatedTestCase
{
    public enum DistributionLocationTypeEnum
    {
        Folder
    }
}
