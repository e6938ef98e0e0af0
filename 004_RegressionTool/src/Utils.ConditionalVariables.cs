/*
 * Converts a conditional variable's name and its ordered list of value/condition entries into a
 * JSON object: one conditionalValues array of values, each holding its own condition array of
 * name/value pairs.
 */
using Ionic.Zlib;
using LibGit2Sharp;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using System.Collections.Generic;
using System.Xml;
using System.Xml.XPath;
using System.Windows;
using TaskDialogWindow = TaskDialogInterop.TaskDialog;
using System.IO.Compression;
using Application = System.Windows.Application;
using static System.Xml.Xsl.XslCompiledTransform;
using System.Windows.Input;

namespace RegressionTool {
    public static partial class Utils {
        /*generateConditionalVariableObject
        Creates a JObject for conditional variables that follows the below structure
        name: "VAR_NAME",
	    conditionalValues: [
		    {
			    value: "VAR_VALUE",
			    condition: [
				    { name: "CONDITION_VAR", value: "CONDITION_VALUE" }
			    ]
		    },
		    {
			    value: "SECOND_VAR_VALUE",
			    condition: [
				    { name: "CONDITION_VAR", value: "OTHER_CONDITION_VALUE" }
			    ]
		    },]
        */
        private static JObject generateConditionalVariableObject(string conditionalVariableName, List<KeyValuePair<string, Dictionary<string, string>>> conditionalValues) {
            JObject result = new JObject();
            result.Add("name", conditionalVariableName);
            JArray conditionalValuesArray = new JArray();
            // Keeps the caller's list order, and duplicate values are allowed because the input is
            // a list of pairs, not a dictionary; an empty list yields an empty conditionalValues
            // array.
            foreach (KeyValuePair<string, Dictionary<string, string>> conditionalValue in conditionalValues) {
                JObject valueObject = new JObject();
                valueObject.Add("value", conditionalValue.Key);
                JArray condition = new JArray();
                // Each dictionary entry becomes one {name, value} object, so
                // {"OS":"Linux","ARCH":"x64"} gives two condition entries in the dictionary's
                // enumeration order; an empty dictionary gives an empty condition array.
                foreach (KeyValuePair<string, string> variablePair in conditionalValue.Value) {
                    JObject variablePairObject = new JObject();
                    variablePairObject.Add("name", variablePair.Key);
                    variablePairObject.Add("value",variablePair.Value);
                    condition.Add(variablePairObject);

                }
                valueObject.Add("condition", condition);
                conditionalValuesArray.Add(valueObject);
            }
            // Added after the loop, so the property order is name, then conditionalValues.
            result.Add("conditionalValues", conditionalValuesArray);
            return result;
        }
    }
}
