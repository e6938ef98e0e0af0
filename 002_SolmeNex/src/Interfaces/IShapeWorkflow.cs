/*
 * Gives a workflow shape's title, Source, data store and the property names allowed for its shape
 * type.
 */
using System.Collections.Generic;

namespace SolmeNex.Interfaces
{
	public interface IShapeWorkflow
	{
		string title { get; set; }
		string Source { get; set; }
		Dictionary<string, string> GetDataStore();
		List<string> GetAvailableWorkflowPropertiesByShapeType();
	}
}
