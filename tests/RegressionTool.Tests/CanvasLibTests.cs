/*
 * Pins down CanvasLib values that are saved or shown, so a change to enum order, to naming or to a
 * lookup table fails here. Most tests are theories: each InlineData row feeds one input to a
 * static helper and compares a single result. The XExtension and serialized_connection tests build
 * fresh objects, so no test depends on another.
 */
using CanvasLib;
using CanvasLib.Helpers;
using CanvasLib.Objects;
using SolmeNex.Serialization;
using Xunit;
using SubType = CanvasLib.EShapeTypes.SubType;

namespace RegressionTool.Tests
{
    public class CanvasLibTests
    {
        [Theory]
        [InlineData(SubType.xTask, true)]
        [InlineData(SubType.xGatewayDecision, true)]
        [InlineData(SubType.xXSLTCallIncludeXSLT, true)]
        [InlineData(SubType.xGatewayFork, false)]
        [InlineData(SubType.xXSLTForeach, false)]
        public void IsWorkFlowItemTakesTasksAndDecisionsButNotOtherGateways(SubType type, bool expected)
        {
            // The gateways split: the decision gateway counts as a workflow item and the fork does
            // not, and likewise the XSLT call-include counts while foreach does not.
            Assert.Equal(expected, EShapeTypes.IsWorkFlowItem(type));
        }

        /// <summary>
        /// Shapes are saved with their kind as a number, so the implicit numbering must not move.
        /// </summary>
        [Theory]
        [InlineData(SubType.xFTPTransfer, 32)]
        [InlineData(SubType.xDocumentMessage, 4)]
        [InlineData(SubType.xEagleCustomOut, 22)]
        [InlineData(SubType.xReceiver, 24)]
        [InlineData(SubType.xTranslatorBloombergLookup, 89)]
        [InlineData(SubType.xTranslatorStatus, 99)]
        [InlineData(SubType.xTranslatorInclude, 107)]
        public void SubTypeCodesStayAsSaved(SubType type, int code)
        {
            // The int cast reads the member's position in the enum. Inserting or reordering
            // members ahead of one of these rows, for example ahead of xFTPTransfer at 32, shifts
            // its code and fails here.
            Assert.Equal(code, (int)type);
            // This does not depend on the row but runs for each one: Type.CONTAINERS must stay 5.
            Assert.Equal(5, (int)EShapeTypes.Type.CONTAINERS);
        }

        [Theory]
        [InlineData(SubType.xTaskXSLT, "Task XSLT", "TaskXSLT")]
        [InlineData(SubType.xFxMsgExchangeDB_SQL, "Fx Msg Exchange DB SQL", "FxMsgExchangeDBSQL")]
        [InlineData(SubType.notinit, "notinit", "notinit")]
        [InlineData(SubType.xTask, "Task", "Task")]
        public void TypeInfoNamesAKindAfterItsSubType(SubType type, string title, string nameBase)
        {
            // The rows show how names are derived: the leading x is dropped, Title splits words
            // before capitals while keeping a capital run such as XSLT or DB together, and
            // NameBase drops the underscore. For example, xFxMsgExchangeDB_SQL gives "Fx Msg
            // Exchange DB SQL" and "FxMsgExchangeDBSQL". notinit has no prefix and stays whole in
            // both.
            EShapeTypeInfo info = EShapeTypes.GetTypeInfo(type);

            Assert.Equal(title, info.Title);
            Assert.Equal(nameBase, info.NameBase);
            // Every row, notinit included, must have a non-empty icon string.
            Assert.False(string.IsNullOrEmpty(info.Icon_base64String));
        }

        [Fact]
        public void FunctionDescriptionIsLookedUpByExactName()
        {
            // The lookup matches the exact name. AtoF and AtoI are found, while the lowercase atoi
            // gives a description whose Format is null or empty instead of throwing.
            var atof = FunctionsHintHelper.GetFunctionDescription("AtoF");

            Assert.Equal("double AtoF(object[, decsep[, thoussep]])", atof.Format);
            Assert.Equal("AtoF('47,000.54','.',',')", atof.Example);
            Assert.Equal("integer AtoI(object)", FunctionsHintHelper.GetFunctionDescription("AtoI").Format);
            Assert.True(string.IsNullOrEmpty(FunctionsHintHelper.GetFunctionDescription("atoi").Format));
        }

        [Theory]
        [InlineData("a:X:b:c!d:Y:e:f!bad", "X,Y")]
        [InlineData("", "")]
        [InlineData("a:XY:b:c!d:X:e:f", "XY,X")]
        public void TagValueToCsvListsTheTagsOfFourPartEntriesOnce(string tagValue, string csv)
        {
            // Entries are split on '!' and their fields on ':'. Only an entry with four fields
            // counts, and its tag is the second field, so "bad" is skipped. Tags are joined with
            // commas in input order and are not sorted, which is why the third row gives XY before
            // X. An empty input gives an empty string.
            Assert.Equal(csv, PropsHelper.TagValueToCsv(tagValue));
        }

        [Theory]
        [InlineData("WarehouseTransaction", "WarehousePosition", "HOLDING")]
        [InlineData("WarehouseTransaction", "warehousetrade", "TRADES")]
        [InlineData("WarehouseTransaction", "WarehousePerformance", "PERFORM")]
        [InlineData("WarehouseTransaction", "unknown", "ESTAR")]
        [InlineData("EntityTransaction", "unknown", "RULES")]
        [InlineData("ReferenceTransaction", "naicdesignation", "ISTAR")]
        [InlineData("ReferenceTransaction", "unknown", "PACE_MASTER")]
        [InlineData("Other", "WarehousePosition", "ESTAR")]
        public void ExtensionSchemaFollowsMessageAndRecord(string message, string record, string schema)
        {
            // The schema depends on both names. Record names match without regard to case
            // (warehousetrade gives TRADES). An unknown record falls back to a default for each
            // message: ESTAR, RULES or PACE_MASTER. Any other message gives ESTAR, whatever the
            // record.
            Assert.Equal(schema, new XExtension { MessageName = message, RecordName = record }.GetSchamaName());
        }

        [Fact]
        public void ExtensionRequiredFieldsAndEmptyRequest()
        {
            var ext = new XExtension { MessageName = "WarehouseTransaction", RecordName = "WarehousePerformance" };

            // The required fields follow the record name. The second call shows that the lowercase
            // "warehouseposition" still gives the position field.
            Assert.Equal(new[] { "ENTITY_ID", "EFFECTIVE_DATE", "SRC_INTFC_INST", "PERF_FREQ_CODE", "DICTIONARY_NAME" }, ext.GetRequiredFields());
            Assert.Equal(new[] { "POSITION_ID" }, new XExtension { MessageName = "WarehouseTransaction", RecordName = "warehouseposition" }.GetRequiredFields());
            // Nothing to create without content and table.
            Assert.Equal("", ext.GetJSONRequest());
        }

        [Fact]
        public void SerializedConnectionRoundTripsThroughSerializationInfo()
        {
            // The object-array comparison below also checks types, so fromIDX must come back as
            // the int 2, not as a long or a string.
            var info = new CustomSerializationInfo { { "fromUID", "FXA" }, { "toUID", "FXB" }, { "fromIDX", 2 }, { "toIDX", 5 } };
            var saved = new CustomSerializationInfo();

            new serialized_connection(info).GetObjectData(saved);
            var back = new serialized_connection(saved);

            // GetObjectData writes the class's full name under InternalType, besides the four
            // connection values.
            Assert.Equal("CanvasLib.Objects.serialized_connection", saved["InternalType"]);
            Assert.Equal(new object[] { "FXA", "FXB", 2, 5 }, new object[] { back.fromUID, back.toUID, back.fromIDX, back.toIDX });
        }
    }
}
