/*
 * Declares an empty class, Converters, that holds no members or logic.
 */
namespace RegressionTool.Components.Converters
{
    class Converters
    {
    }
}
