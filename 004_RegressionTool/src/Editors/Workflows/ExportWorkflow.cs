using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CanvasLib;
using CanvasLib.CanvasObject;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SolmeNex.Interfaces;
using SolmeNex.Serialization;

namespace RegressionTool.Editors.Workflows
{
    /// <summary>Turns a workflow drawn on a canvas into the text of its .wrf file.</summary>
    public static class ExportWorkflow
    {
        /// <summary>
        /// Walks the shapes reachable from beginShape, each once, in the order they are reached.
        /// Every shape becomes a step with its type, title, execution order, stored values and
        /// export data, and the titles of the steps it leads to.
        /// </summary>
        public static string Make(Shape beginShape, DrawingCanvas canvas, string workflowName)
        {
            var steps = new List<Shape> { beginShape };
            for (int i = 0; i < steps.Count; i++)
                steps.AddRange(canvas.GetNextShapes(steps[i]).Where(x => !steps.Contains(x)).Distinct());

            return new XElement("workflow", new XAttribute("name", workflowName),
                steps.Select(shape => new XElement("step",
                    new XAttribute("name", shape.title ?? string.Empty),
                    new XAttribute("type", shape.type),
                    new XAttribute("order", shape.executionOrder),
                    shape.GetDataStore().Select(x => new XElement("param", new XAttribute("name", x.Key), x.Value)),
                    new XElement("data", new XCData(shape.getExportData())),
                    canvas.GetNextShapes(shape).Select(x => new XElement("next", x.title))))).ToString();
        }

        /// <summary>
        /// The canvas worksheet of a workflow generated from steps, in the form DrawingCanvas.RestoreFromState reads
        /// before Make exports it: a Begin shape leading to one task shape a step, in step order, each task holding
        /// its step's definition (its name and definition given) in its data store. The worksheet's store names the phase.
        /// </summary>
        public static string Worksheet(string phase, IEnumerable<KeyValuePair<string, JObject>> steps)
        {
            var shapes = new SerializationObjectsList { WorkflowShape("Begin", EShapeTypes.SubType.Begin_Evaluation, 0, new Dictionary<string, string>()) };
            var connections = new SerializationObjectsList();
            foreach (var step in steps)
            {
                var store = step.Value.Properties().ToDictionary(x => x.Name, x => x.Value.Type == JTokenType.String ? (string)x.Value : x.Value.ToString(Formatting.None));
                shapes.Add(WorkflowShape(step.Key, EShapeTypes.SubType.ShapeWorkflowTask, shapes.Count, store));
                connections.Add(new CustomSerializationInfo { ["InternalType"] = "CanvasLib.Objects.serialized_connection", ["fromUID"] = shapes[shapes.Count - 2]["uid"], ["toUID"] = shapes[shapes.Count - 1]["uid"], ["fromIDX"] = 0, ["toIDX"] = 0 });
            }
            return WorksheetSerializer.Serialize(new WorksheetObject
            {
                WorkSheetPattern = WorksheetPatterns.WRF,
                mainDataStore = new Dictionary<string, string> { ["phase"] = phase },
                shapes = shapes,
                connections = connections
            });
        }

        /// <summary>A workflow shape as the canvas saves one (Shape.GetObjectData): a Begin shape has no in slot.</summary>
        private static CustomSerializationInfo WorkflowShape(string title, EShapeTypes.SubType type, int order, Dictionary<string, string> store)
        {
            return new CustomSerializationInfo
            {
                ["InternalType"] = "CanvasLib.ShapeWorkflow",
                ["x"] = 30.0 + 120 * order, ["y"] = 45.0, ["title"] = title, ["description"] = "", ["uid"] = "FXSTEP" + order,
                ["type"] = (int)type, ["inSlotAreas"] = order == 0 ? 0 : 1, ["outSlotAreas"] = 1, ["shape_datastore"] = store
            };
        }
    }
}
