using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CanvasLib;
using CanvasLib.CanvasObject;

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
    }
}
