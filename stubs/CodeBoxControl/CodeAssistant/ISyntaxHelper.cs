// Stand-in for the outside CodeBoxControl library: the functions of a language that a CodeBox offers.
using System.Collections.Generic;

namespace CodeBoxControl.CodeAssistant
{
    public interface ISyntaxHelper
    {
        List<string> functions { get; }
        /// <summary>The functions by category, or null when they have none.</summary>
        Dictionary<string, List<string>> functionsWithCategories { get; }
        FunctionDescription GetFunctionDescription(string name);
    }
}
