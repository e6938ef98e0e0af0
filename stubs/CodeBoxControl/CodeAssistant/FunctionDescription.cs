// Stand-in for the outside CodeBoxControl library: the help text of one function offered by a CodeBox.
namespace CodeBoxControl.CodeAssistant
{
    public class FunctionDescription
    {
        public string Format { get; set; }
        public string ParameterTypes { get; set; }
        public string ParametersTemplate { get; set; }
        public string ReturnsValue { get; set; }
        public string Example { get; set; }
        public string Note { get; set; }
        /// <summary>Text inserted when the function is picked.</summary>
        public string Text2Paste { get; set; }
    }
}
