/*
 * A canvas shape for a simple expression whose sub-type sets its height and which properties it
 * shows. The position constructors clear the slot lists, disable conditions and copy the
 * sub-type's name into the data store under "exchangeType". When the shape gains focus, FocusSet
 * fills the property window and hands the canvas a script editor whose changes update Expression
 * and the shape's connections.
 */
using CanvasLib.Controls.ScriptBar;
using SolmeNex.Serialization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using static CanvasLib.EShapeTypes;

namespace CanvasLib {
    public class ShapeSimpleExpression : ShapeExpression {
        public override void GetObjectData(CustomSerializationInfo info) { 
			base.GetObjectData(info);
            // Removing first makes the entry hold this subclass's full name in place of whatever
            // the base call stored.
            info.Remove("InternalType");
            info.Add("InternalType", GetType().FullName);
		}

        public ShapeSimpleExpression(Canvas ctx, CustomSerializationInfo info) : base(ctx, info) {
            IsConditionAllowed = false;
            // dataStore can be null here, hence the guard.
            if (dataStore != null) dataStore["exchangeType"] = type.ToString();
        }

		public ShapeSimpleExpression(Canvas ctx, double x, double y, SubType type) : this(ctx, x, y) {
			// The chained constructor already wrote "exchangeType" from the previous type, so the
			// entry is rewritten with the new one.
			this.type = type;
            dataStore["exchangeType"] = this.type.ToString();

            title = GetTypeInfo(this.type, null).Title;

            AlignHeightBySlots();
		}


		public ShapeSimpleExpression(Canvas ctx, double x, double y) : base(ctx, x, y) {
            inSlotAreas.Clear();
            outSlotAreas.Clear();
            IsConditionAllowed = false;
            if (dataStore != null) dataStore["exchangeType"] = type.ToString();
        }

		public override void AlignHeightBySlots() { 
            // Commit and rollback shapes are 22 high, and every other sub-type is 50.
            if (type == SubType.xDbCommit || type == SubType.xDbRollback)
                height = 22;
            else
                height = 50;
		}


        protected override void FocusSet(bool value) {
            // Losing focus does nothing, because the panels are rebuilt only on gaining focus.
            if (!value) return;
            
            StackPanel sp = new StackPanel();
            var props = new List<List<FrameworkElement>>();

            // Only xFxExpression offers Name and Description, and each keystroke updates the field
            // and redraws the canvas.
            if (type == SubType.xFxExpression) {
                var nameLine = PropsHelper.GetEditablePropLine("Name", title);
                (nameLine[1] as TextBox).TextChanged += delegate (object sender, TextChangedEventArgs e) {
                    title = (sender as TextBox).Text;
                    GetDrawingCanvas().Refresh();
                };
                props.Add(nameLine);

                var descrLine = PropsHelper.GetEditablePropLine("Description", Description);
                (descrLine[1] as TextBox).TextChanged += delegate (object sender, TextChangedEventArgs e) {
                    Description = (sender as TextBox).Text;
                    (ctx as IDrawingCanvas).Refresh();
                };
                props.Add(descrLine);

                sp.Children.Add(PropsHelper.GetPropGrid(props));
            }
            else if (type == SubType.xDbCommit || type == SubType.xDbRollback) {
                var condLine = PropsHelper.GetEditableCodeBoxLine("Condition", Expression);
                (condLine[1] as TextBox).TextChanged += delegate (object sender, TextChangedEventArgs e) {
                    Expression = (sender as TextBox).Text;
                };
                props.Add(condLine);

                sp.Children.Add(PropsHelper.GetPropGrid(props));
			}

			GetDrawingCanvas().props_win_content.Content = sp;

            var scriptControl = new ScriptEditorGasket() {
                ScriptValue = Expression,
                owner = this
            };
            // Each script edit overwrites Expression and then rebuilds the shape's connections
            // from it.
            scriptControl.OnChange += delegate (ScriptEditorGasket sender, RoutedEventArgs e) {
                Expression = sender.ScriptValue;
                GetDrawingCanvas().SetConnectionsByExpression(this);
            };

            GetDrawingCanvas().SetScriptGasket(scriptControl);

        }        
    }
}
