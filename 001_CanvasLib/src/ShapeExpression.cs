/*
 * Builds an expression block with one in slot, value, and one out slot, result, plus its property
 * panel. Both constructors rebuild the slots and then enable the condition slot; the one for a new
 * shape also sets the kind and a title that is unique on a drawing canvas. On focus, the panel
 * shows the name, editable only while no link leaves the shape, and hands Expression to the script
 * bar, whose changes are written straight back to Expression.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using CanvasLib.Controls.ScriptBar;
using SolmeNex.Serialization;

namespace CanvasLib
{
    /// <summary>
    /// Expression block: its Expression, edited in the script bar, is computed from the value on its
    /// in slot and given out as "result".
    /// </summary>
    public class ShapeExpression : Shape
    {
        public override void GetObjectData(CustomSerializationInfo info)
        {
            // Nothing is added beyond the base data; on load, CreateSlots rebuilds the slots
            // rather than reading them back.
            base.GetObjectData(info);
        }

        public ShapeExpression(Canvas ctx, CustomSerializationInfo info)
            : base(ctx, info)
        {
            CreateSlots();
            EnableConditionSlot();
        }

        public ShapeExpression(Canvas ctx, double x, double y)
            : base(ctx, x, y)
        {
            type = EShapeTypes.SubType.xFxExpression;
            if (ctx is IDrawingCanvas)
                title = (ctx as IDrawingCanvas).GetUniqueTitle(EShapeTypes.GetTypeInfo(type).NameBase, this);
            CreateSlots();
            EnableConditionSlot();
        }

        void CreateSlots()
        {
            // Clearing first means the shape ends with exactly one slot each way, whatever the
            // base constructor left in the lists.
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            inSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.IN, "value"));
            outSlotAreas.Add(new DrawSlotAreaWorkflow(this, DrawSlotArea.slot_direction_e.OUT, "result"));
            AlignHeightBySlots();
        }

        /// <summary>
        /// Name (editable while nothing reads the result) and the expression in the script bar.
        /// </summary>
        protected override void FocusSet(bool value)
        {
            // Losing focus leaves the panel and the script bar as they are.
            if (!value) return;

            StackPanel wrp = new StackPanel();
            wrp.Children.Add(PropsHelper.GetHeader(EShapeTypes.GetTypeInfo(type).Title.ToUpper()));
            List<FrameworkElement> entry;
            if (!HasOutgoingRelations())
            {
                entry = PropsHelper.GetEditablePropLine("Name", title);
                (entry[1] as TextBox).TextChanged += (sender, e) =>
                {
                    title = (sender as TextBox).Text;
                    (ctx as IDrawingCanvas).Refresh();
                };
            }
            else
                entry = PropsHelper.GetReadOnlyPropLine("Name", title, "Object has outgoing connections!");
            wrp.Children.Add(PropsHelper.GetPropGrid(new List<List<FrameworkElement>>() { entry }));
            (ctx as IDrawingCanvas).props_win_content.Content = wrp;

            ScriptEditorGasket sed = new ScriptEditorGasket() { ScriptValue = Expression, owner = this };
            sed.OnChange += (ScriptEditorGasket sender, RoutedEventArgs e) => { Expression = sender.ScriptValue; };
            (ctx as IDrawingCanvas).SetScriptGasket(sed);
        }
    }
}
