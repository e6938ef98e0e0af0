/*
 * Keeps shape validation in step with edits to the canvas's shape list. ShapesOnListChanged
 * handles additions, changes and resets, and ShapesOnBeforeListChanged handles deletions while the
 * deleted shape can still be read from the list. Shapes whose subtype is in typesToCheckRename
 * trigger validation of the whole workspace (myws), while other changed shapes validate only
 * themselves. Both handlers do nothing while myws is null.
 */
using CanvasLib.Objects;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using SolmeNex.Core;
using SolmeNex.Interfaces;

namespace CanvasLib.CanvasObject
{
    public partial class DrawingCanvas : Canvas, IDrawingCanvas, INotifyPropertyChanged
    {
        private static bool showDialogForObjects = true;

        /// <summary>
        /// Subtypes whose add, change or delete triggers validation of the whole workspace instead
        /// of one shape. It is checked only with Contains, so the order of entries does not matter.
        /// </summary>
        public static List<EShapeTypes.SubType> typesToCheckRename = new List<EShapeTypes.SubType>{
            EShapeTypes.SubType.xDataQuery,
            EShapeTypes.SubType.xDataLookup,
            EShapeTypes.SubType.xRunPanel,
            EShapeTypes.SubType.xReciverFxMsgExchangeDB,
            EShapeTypes.SubType.xFxMsgExchangeDB,
            EShapeTypes.SubType.xFxMsgExchangeDB_SQL,
            EShapeTypes.SubType.xFxMsgExchangeEMAIL_GET,
            EShapeTypes.SubType.xFxMsgExchangeEMAIL_POST,
            EShapeTypes.SubType.xFxMsgExchangeFILE_COPY,
            EShapeTypes.SubType.xFxMsgExchangeFILE_GET,
            EShapeTypes.SubType.xFxMsgExchangeFILE_POST,
            EShapeTypes.SubType.xFxMsgExchangeFTP_GET,
            EShapeTypes.SubType.xFxMsgExchangeFTP_POST,
            EShapeTypes.SubType.xFxMsgExchangeFTPS_GET,
            EShapeTypes.SubType.xFxMsgExchangeFTPS_POST,
            EShapeTypes.SubType.xInclude,
            EShapeTypes.SubType.xLoopFor,
            EShapeTypes.SubType.xLoopWhile,
            EShapeTypes.SubType.xTranslatorJoin,
            EShapeTypes.SubType.xTranslatorXSDValidation,
            EShapeTypes.SubType.xTranslatorXSLTransform,
            EShapeTypes.SubType.xTranslatorGroup,
            EShapeTypes.SubType.xTranslatorPreprocessor,
            EShapeTypes.SubType.xTranslatorShellCommand,
            EShapeTypes.SubType.xXSLTDBLookup,
            EShapeTypes.SubType.xXSLTDBLookup_SQL,
            EShapeTypes.SubType.xExtractReceiver,
            EShapeTypes.SubType.xTranslatorGroup,
            EShapeTypes.SubType.xTranslatorInclude,
            EShapeTypes.SubType.xPythonLookup,
            EShapeTypes.SubType.xFileMashup
        };

        internal void ShapesOnListChanged(object sender, ListChangedEventArgs args)
        {
            if (myws is null) return;

            switch (args.ListChangedType)
            {
                case ListChangedType.ItemAdded:

                    // NewIndex is the position of the shape just inserted, so it is read back from
                    // shapes to get its subtype.
                    var shItemAdded = shapes[args.NewIndex];
                    if (typesToCheckRename.Contains(shItemAdded.type))
                    {
                        myws.Validate();
                    }
                    break;

                case ListChangedType.ItemChanged:

                    var shItemChanged = shapes[args.NewIndex];
                    // A listed subtype revalidates the whole workspace. Any other changed shape
                    // calls only its own Validate.
                    if (typesToCheckRename.Contains(shItemChanged.type))
                    {
                        myws.Validate();
                    }
                    else
                        shItemChanged.Validate();
                    break;

                case ListChangedType.Reset:
                     // A reset clears the complex objects registered under this workspace's
                     // validation id, and no validation runs.
                     ErrorsManager.ResetComplexObjectsToCheck(myws.GetValidationId());
                    break;
            }
        }

        internal void ShapesOnBeforeListChanged(object sender, ListChangedEventArgs args)
        {
            if (myws is null) return;

            switch (args.ListChangedType)
            {
                case ListChangedType.ItemDeleted:
 
                    // An OldIndex outside the current list would make the indexer throw, so such
                    // events are ignored.
                    if(args.OldIndex< 0 || this.shapes.Count <= args.OldIndex) return;

                    // Reading the shape at OldIndex relies on it still being in the list when this
                    // handler runs.
                    var shItemDeleted = shapes[args.OldIndex];
                    if (typesToCheckRename.Contains(shItemDeleted.type))
                    {
                        // The workspace is revalidated only when RemoveComplexObjectToCheck
                        // returns true for this title. If nothing was removed, no full validation
                        // runs.
                        if(ErrorsManager.RemoveComplexObjectToCheck(myws.GetValidationId(), shItemDeleted.title))
                        myws.Validate();
                    }
                    break;

                default: break;
            }
        }
    }
}
