/*
 * Checks three canvas and SolmeNex paths. A worksheet built from serialization infos must come
 * back whole from WorksheetSerializer.Serialize and Deserialize, with its nested values and its
 * connection. SQLRequests.CreateBindFile must write an XML file whose EVENT elements carry no
 * repeated SUB_MSG_TYPE. FileCache must store and return text for paths both under /eis and
 * outside it. The tests share no objects, but the cache test changes the static
 * ZenraRel.AppScopeStorage, so it saves the old value first and puts it back in finally, even when
 * an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using CanvasLib.Objects;
using SolmeNex.Core;
using SolmeNex.DataExchange;
using SolmeNex.Serialization;
using XSpreadSheet.Tests;
using Xunit;

namespace RegressionTool.Tests
{
    public class CanvasAndSolmeNexJobTests
    {
        /// <summary>
        /// A worksheet of a host that gives the canvas no worksheet (no Warnings): shapes, a grid and
        /// a connection in the form the canvas saves (_getJsonData) and reads back (_setJsonData,
        /// LoadObjectsFromSerialized). DrawingCanvas itself does not load under Mono.
        /// </summary>
        [Fact]
        public void WorksheetWithShapesGridAndConnectionIsSavedAndRestored()
        {
            // The grid carries the nested values that a round trip must keep: a string dictionary
            // under shape_datastore and one row of two DataCell objects under base_data.
            var grid = new CustomSerializationInfo
            {
                { "InternalType", "CanvasLib.ShapeGrid" }, { "x", 30.0 }, { "y", 30.0 }, { "title", "Source" }, { "uid", "FXA" },
                { "direction", 1 }, { "shape_datastore", new Dictionary<string, string> { { "settings", "s" } } },
                { "base_data", new List<List<DataCell>> { new List<DataCell> { new DataCell { Text = "ID" }, new DataCell { Text = "int" } } } },
            };
            var expression = new CustomSerializationInfo
            {
                { "InternalType", "CanvasLib.ShapeExpression" }, { "x", 330.0 }, { "y", 30.0 }, { "title", "Expr" }, { "uid", "FXB" },
                { "expression", ":Source.ID: + 1" },
            };
            var connection = new CustomSerializationInfo();
            // The connection info is filled by serialized_connection.GetObjectData rather than by
            // hand. The saved keys are therefore whatever that class writes, and the read-back at
            // the end goes through the same class.
            new serialized_connection(new CustomSerializationInfo { { "fromUID", "FXA" }, { "toUID", "FXB" }, { "fromIDX", 0 }, { "toIDX", 2 } }).GetObjectData(connection);
            var saved = new WorksheetObject
            {
                shapes = new SerializationObjectsList { grid, expression },
                connections = new SerializationObjectsList { connection },
                mainContainerSize = new System.Windows.Size(5000, 5000),
            };

            // back is a fresh object from the serialized form, so every assertion below checks
            // what survived serialization, not the instances built above.
            WorksheetObject back = WorksheetSerializer.Deserialize(WorksheetSerializer.Serialize(saved));

            Assert.NotNull(back);
            Assert.Null(back.Warnings);
            Assert.Equal(5000, back.mainContainerSize.Width);
            // Shapes come back in saved order: index 0 is the grid and index 1 is the expression.
            // Packing several typed reads into one object array lets a single failure message show
            // all of them; boxed values must match in type too, so x must read back as the double
            // 30.0.
            CustomSerializationInfo g = back.shapes[0], e = back.shapes[1];
            Assert.Equal(new object[] { "CanvasLib.ShapeGrid", 30.0, "FXA", 1 }, new object[] { g.GetString("InternalType"), g.GetDouble("x"), g.GetString("uid"), g.GetInt32("direction") });
            Assert.Equal("s", g.GetObject<Dictionary<string, string>>("shape_datastore")["settings"]);
            Assert.Equal(new[] { "ID", "int" }, g.GetObject<List<List<DataCell>>>("base_data")[0].Select(c => c.Text));
            Assert.Equal(new object[] { "FXB", 330.0, ":Source.ID: + 1" }, new object[] { e.GetString("uid"), e.GetDouble("x"), e.GetString("expression") });
            var conn = new serialized_connection(back.connections[0]);
            Assert.Equal(new object[] { "FXA", "FXB", 0, 2 }, new object[] { conn.fromUID, conn.toUID, conn.fromIDX, conn.toIDX });
        }

        [Fact]
        public void BindFileHoldsEachTemplateOnce()
        {
            // GetTempFileName creates an empty file, which CreateBindFile writes over. The finally
            // block deletes it whether or not the assertions pass.
            string path = Path.GetTempFileName();
            try
            {
                SQLRequests.CreateBindFile(path);

                // Gives each EVENT's SUB_MSG_TYPE text in document order. An EVENT without that
                // child gives null through the string cast.
                var kinds = XDocument.Load(path).Root.Elements("EVENT").Select(ev => (string)ev.Element("SUB_MSG_TYPE")).ToList();
                Assert.NotEmpty(kinds);
                // Comparing the distinct sequence with the whole list fails on any repeat: kinds
                // A, B, A have the distinct form A, B, which is one item shorter.
                Assert.Equal(kinds.Distinct(), kinds);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CachedFileIsFoundAgainInsideAndOutsideEis()
        {
            // A GUID-named folder under the temp path keeps this run's cache apart from every
            // other run's.
            string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            string old = ZenraRel.AppScopeStorage;
            try
            {
                ZenraRel.AppScopeStorage = root;
                // The folder is created after AppScopeStorage points at root and before the
                // FileCache is made and enabled.
                Directory.CreateDirectory(ZenraRel.AppScopeStorageBrilelin);
                var cache = new FileCache();
                cache.EnableCache();

                // One path is under /eis and one is outside it, and both must be stored and found
                // through the same two calls.
                foreach (string name in new[] { "/tpe/data/outside.txt", "/eis/ejmwf/inside.wrf" })
                {
                    // .Result blocks on the task. isNegative being false marks a successful set,
                    // and below a successful get.
                    Assert.False(cache.SetFile(name, "content of " + name).Result.isNegative);
                    WSWelriLorAnsw found = cache.GetFile(name).Result;
                    Assert.False(found.isNegative, name);
                    // The message comes back packed, and UnpackString must give exactly the text
                    // that was stored.
                    Assert.Equal("content of " + name, WorksheetSerializer.UnpackString(found.message));
                }
            }
            finally
            {
                ZenraRel.AppScopeStorage = old;
                Directory.Delete(root, true);
            }
        }
    }
}
