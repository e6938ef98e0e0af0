/*
 * Checks a drawing canvas for broken references and wrong workflow wiring, and returns each
 * finding as a coded error tied to a shape. For each expression shape, DoValidate parses the
 * expression into tokens and hands them to ValidateConnectionsByExpression. That method removes
 * from the caller's list every token it can resolve to a shape output, grid row or panel slot, or
 * that it ignores, and records each resolved shape and index. Whatever stays in the list becomes a
 * 1001 error. DoValidate then checks that workflow Begin and End appear together, and on workflow
 * worksheets that dataflow runs only from Begin to connector shapes. The class holds no fields, so
 * each call depends only on its arguments.
 */
using CanvasLib.Objects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CanvasLib.CanvasObject
{
    public class DatagramValidator
    {
        /// <summary>
        /// One finding: the shape it is shown on, a code (1001 for expressions, 2001 to 2004 for
        /// workflow rules), a level that every check here sets to 0, and a readable message.
        /// </summary>
        public class ValidationError
        {
            public Shape shape;
            public int err_code;
            public int err_level;
            public string err_decription;
        }

        public DatagramValidator()
        {

        }

        /// <summary>
        /// Resolves each token in vars against the canvas shapes, adding the shape and its slot or
        /// row index to need for every hit and removing that token from the caller's own list. The
        /// token's first character picks the lookup: ':' for named outputs and parameters, '|' or
        /// ':G_..._G:' for grid aliases and file mashup columns, '@' for slot panel slots; tokens
        /// with any other start are dropped without a match.
        /// </summary>
        public bool ValidateConnectionsByExpression(List<Shape> shapes, List<string> vars, out List<ExpressionRefInfo> need)
        {
            need = new List<ExpressionRefInfo>();
            // Walks backwards so that RemoveAt(i) only shifts entries already handled, while the
            // lower indices still to visit keep their positions.
            for (int i = vars.Count - 1; i >= 0; i--)
            {
                // Colon tokens take this branch unless they both start with ':G_' and end with
                // '_G:', so ':G_x:' is treated as a plain named reference.
                if (vars[i].StartsWith(":") && (!vars[i].StartsWith(":G_") || !vars[i].EndsWith("_G:")))
                {
                    // Drops the first and last characters, on the basis that the token is wrapped
                    // in colons: ':Calc.Out:' (length 10) becomes 'Calc.Out:' and then its first 8
                    // characters, 'Calc.Out'.
                    string find_var = vars[i].Substring(1).Substring(0, vars[i].Length - 2);
                    // Shapes are tried in list order and the first shape that resolves the token
                    // wins; some branches also end the scan when a title matches but no usable
                    // slot exists.
                    foreach (Shape item in shapes)
                    {
                        // Multi-output shapes need 'title.slot': the text before the first dot
                        // must equal the shape title and the rest names an OUT slot, so 'Calc.Out'
                        // looks for slot 'Out' on the shape titled 'Calc'.
                        if (item is IShapeMultiExpression && find_var.IndexOf(".") > -1)
                        {
                            string body = find_var.Substring(0, find_var.IndexOf("."));
                            string recipe = find_var.Substring(find_var.IndexOf(".") + 1);
                            if (body == item.title)
                            {
                                int idx = (item as IShapeMultiExpression).GetSlotNumberByName(recipe, DrawSlotArea.slot_direction_e.OUT);
                                // A slot hidden on a ShapeSpecial counts as missing, so a
                                // reference to an invisible output stays unresolved.
                                if (idx != -1 && item is ShapeSpecial && !((ShapeSpecial)item).OutSlotAreasDefs[idx].IsVisible)
                                    idx = -1;
                                // Once the title matches, the scan stops either way, so a matching
                                // title with no such slot leaves the token unresolved instead of
                                // trying later shapes.
                                if (idx > -1)
                                {
                                    need.Add(new ExpressionRefInfo() { obj = item, idx = idx });
                                    vars.RemoveAt(i);
                                    break;
                                }
                                else
                                    break;
                            }
                        }
                        else if (item is ShapeXslTransform)
                        {
                            // IndexOf greater than 0 demands a non-empty title before the dot.
                            if (find_var.IndexOf(".") > 0)
                            {
                                string body = find_var.Substring(0, find_var.IndexOf("."));
                                if (body == item.title)
                                {
                                    string recipe = find_var.Substring(find_var.IndexOf(".") + 1);
                                    // RESULT_DATA is the only output name accepted and always maps
                                    // to index 0; any other name after a matching title still ends
                                    // the scan, with the token left in vars.
                                    if (recipe == "RESULT_DATA")
                                    {
                                        need.Add(new ExpressionRefInfo() { obj = item, idx = 0 });
                                        if (vars.Count > i)
                                            vars.RemoveAt(i);
                                    }
                                    break;
                                }
                            }
                        }
                        else if (item is ShapeExpression || item is ShapeConstant)
                        {
                            // Expression and constant shapes are matched on the whole stripped
                            // token against the title, and the index recorded is 0.
                            if (find_var == item.title)
                            {
                                need.Add(new ExpressionRefInfo() { obj = item, idx = 0 });
                                if (vars.Count > i)
                                    vars.RemoveAt(i);
                                break;
                            }
                        }
                        else if (item is ShapeCode)
                        {
                            // Code shapes match the whole token against each output slot label,
                            // not a "title.slot" form. A matching label ends the shape scan.
                            bool codeFound = false;
                            // The slot's own idx value is recorded, not its position in
                            // outSlotAreas; the first label equal to the token wins.
                            foreach (DrawSlotArea d in item.outSlotAreas)
                            {
                                if (find_var == d.label)
                                {
                                    need.Add(new ExpressionRefInfo() { obj = item, idx = d.idx });
                                    if (vars.Count > i)
                                        vars.RemoveAt(i);
                                    codeFound = true;
                                    break;
                                }
                            }
                            if (codeFound)
                                break;
                        }
                        else if (item is ShapeGridLookup)
                        {
                            bool found = false;
                            // For-each translators are matched on the whole token against each
                            // out-var value, and the dictionary key of the matching value becomes
                            // the index.
                            if (item.type == EShapeTypes.SubType.xTranslatorForEach)
                            {
                                SortedDictionary<int, string> dict = (item as ShapeGridLookup).GetOutVars();
                                foreach (KeyValuePair<int, string> d in dict)
                                {
                                    if (d.Value == find_var)
                                    {
                                        need.Add(new ExpressionRefInfo() { obj = item, idx = d.Key });
                                        if (vars.Count > i)
                                        {
                                            vars.RemoveAt(i);
                                            found = true;
                                        }
                                        break;
                                    }
                                }
                            }
                            else if (find_var.IndexOf(".") > 0)
                            {
                                // Other grid lookups use 'title.name'; after a title match, the
                                // break below ends the scan whether or not any out-var matched the
                                // name.
                                string body = find_var.Substring(0, find_var.IndexOf("."));
                                if (body == item.title)
                                {
                                    string recipe = find_var.Substring(find_var.IndexOf(".") + 1);
                                    SortedDictionary<int, string> dict = (item as ShapeGridLookup).GetOutVars();
                                    foreach (KeyValuePair<int, string> d in dict)
                                    {
                                        if (d.Value == recipe)
                                        {
                                            need.Add(new ExpressionRefInfo() { obj = item, idx = d.Key });
                                            if (vars.Count > i)
                                            {
                                                vars.RemoveAt(i);
                                                found = true;
                                            }
                                            break;
                                        }
                                    }
                                    break;
                                }
                            }
                            // found is set only after an actual removal, so a for-each translator
                            // with no matching value lets the scan go on to later shapes.
                            if (found)
                            {
                                break;
                            }
                        }
                        else if (item is ShapeGrid)
                        {
                            if (vars.Count > i)
                            {
                                // Grids are searched with the raw token, colons included, not with
                                // the stripped name.
                                int idx = (item as ShapeGrid).GetRowByAlias(vars[i]);
                                if (idx != -1)
                                {
                                    need.Add(new ExpressionRefInfo() { obj = item, idx = idx });
                                    if (vars.Count > i)
                                        vars.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                        // Runs for each shape still being scanned, after whichever branch above
                        // applied, as long as the token is still in the list. It admits only
                        // input-parameter grids and tokens shaped like ':param_name:', which are
                        // looked up by their raw alias.
                        if (vars.Count > i)
                            if (item is ShapeGrid && item.type == EShapeTypes.SubType.xInParams && vars[i].StartsWith(":param_") && vars[i].EndsWith(":"))
                            {
                                int idx = (item as ShapeGrid).GetRowByAlias(vars[i]);
                                if (idx != -1)
                                {
                                    need.Add(new ExpressionRefInfo() { obj = item, idx = idx });
                                    if (vars.Count > i)
                                        vars.RemoveAt(i);
                                    break;
                                }
                            }
                    }

                }
                else if (vars[i].StartsWith("|") || (vars[i].StartsWith(":G_") && vars[i].EndsWith("_G:")))
                {
                    foreach (Shape item in shapes)
                    {
                        if (item is ShapeGrid)
                        {
                            // The grid alias lookup takes the raw '|...|' or ':G_..._G:' token,
                            // and the first grid with a matching row wins.
                            int idx = (item as ShapeGrid).GetRowByAlias(vars[i]);
                            if (idx != -1)
                            {
                                need.Add(new ExpressionRefInfo() { obj = item, idx = idx });
                                if (vars.Count > i)
                                    vars.RemoveAt(i);
                                break;
                            }
                        }
                        else if (item is ShapeSpecial && item.type == EShapeTypes.SubType.xFileMashup && vars[i].Contains('.'))
                        {
                            // The lookarounds take the word between the leading '|' and a
                            // following '.word|': for '|Orders.Total|' the file part is 'Orders',
                            // and the next pattern takes 'Total' as the column.
                            var file_clause = System.Text.RegularExpressions.Regex.Match(vars[i], @"(?<=\|)\w+(?=\.\w+\|)");
                            if (file_clause.Success)
                                if (file_clause.Value == item.title)
                                {
                                    var col_regex = System.Text.RegularExpressions.Regex.Match(vars[i], @"(?<=\|\w+\.)\w+(?=\|)");
                                    // A title match without a readable column ends the scan and
                                    // leaves the token in vars.
                                    if (!col_regex.Success)
                                        break;
                                    string col = col_regex.Value;
                                    // The column is searched among the shape's OUT slots through
                                    // IShapeMultiExpression, and a hidden slot again counts as
                                    // missing.
                                    int idx = (item as IShapeMultiExpression).GetSlotNumberByName(col, DrawSlotArea.slot_direction_e.OUT);
                                    if (idx != -1 && item is ShapeSpecial && !((ShapeSpecial)item).OutSlotAreasDefs[idx].IsVisible)
                                        idx = -1;
                                    if (idx > -1)
                                    {
                                        need.Add(new ExpressionRefInfo() { obj = item, idx = idx });
                                        vars.RemoveAt(i);
                                        break;
                                    }
                                    else
                                        break;
                                }
                        }
                    }
                }
                else if (vars[i].StartsWith("@"))
                {
                    foreach (Shape item in shapes)
                    {
                        if (item is ShapeSlotPanel)
                        {
                            // Slot panels are searched with the full token, '@' included.
                            int idx = (item as ShapeSlotPanel).GetSlotNumberByName(vars[i]);
                            if (idx != -1)
                            {
                                need.Add(new ExpressionRefInfo() { obj = item, idx = idx });
                                if (vars.Count > i)
                                    vars.RemoveAt(i);
                                break;
                            }
                        }
                    }
                }
                else
                    vars.RemoveAt(i);
            }
            // True only when every token was resolved or dropped; an empty input list also gives
            // true, with need left empty.
            return vars.Count == 0;
        }
        /// <summary>
        /// One resolved reference: the shape found and the OUT slot, row or out-var index on it, as
        /// chosen by the branch that matched.
        /// </summary>
        public struct ExpressionRefInfo
        {
            public Shape obj;
            public int idx;
        }

        /// <summary>
        /// Runs every check in a fixed order and collects all findings instead of stopping at the
        /// first one; errors is a new list on each call, so no earlier results are carried over.
        /// </summary>
        public void DoValidate(DrawingCanvas ctx, out List<ValidationError> errors)
        {
            errors = new List<ValidationError>();
            {
                //ExpressionBox Validation
                {
                    int err_code = 1001;
                    int err_level = 0;

                    var exprboxes = ctx.shapes.OfType<ShapeExpression>();
                    foreach (var exprbox in exprboxes)
                    {
                        // Each expression shape is checked on its own; its token list is built
                        // here and then trimmed by ValidateConnectionsByExpression, so afterwards
                        // it holds only the unresolved references.
                        List<string> vars = exprbox.parseExpression(exprbox.Expression);

                        // The resolved references are collected but not used by this check.
                        List<ExpressionRefInfo> need;
                        bool result = ValidateConnectionsByExpression(ctx.shapes, vars, out need);

                        // Adds one error per unresolved token, so an expression naming two unknown
                        // outputs gets two 1001 errors on the same shape.
                        if (!result)
                            foreach (string var in vars)
                            {
                                string err_decription = var + " doesn't exist in the current scope.";
                                errors.Add(new ValidationError() { shape = exprbox, err_code = err_code, err_level = err_level, err_decription = err_decription });
                            }
                    }
                }
            }

            {
                {
                    //Workflow Validation
                    {
                        int err_code = 2001;
                        int err_level = 0;

                        // Applies on any worksheet type: if the canvas has End shapes but no
                        // Begin, each End gets a 2001 error.
                        var workflowEndBoxes = ctx.shapes.OfType<ShapeWorkflow>().Where(sh => sh.type == EShapeTypes.SubType.xWorkflowEnd);

                        var workflowBeginBox = ctx.shapes.OfType<ShapeWorkflow>().FirstOrDefault(p => p.type == EShapeTypes.SubType.xWorkflowBegin);
                        if (workflowBeginBox == null)
                        {
                            foreach (var rs in workflowEndBoxes)
                            {
                                var err_decription = string.Format("'End' can't be declared without the 'Begin'");
                                errors.Add(new ValidationError() { shape = rs, err_code = err_code, err_level = err_level, err_decription = err_decription });
                            }
                        }
                    }

                    {
                        int err_code = 2002;
                        int err_level = 0;

                        // Mirrors the previous rule: Begin shapes with no End anywhere each get a
                        // 2002 error, and a canvas with neither shape gets no error from these two
                        // rules.
                        var workflowBeginBoxes = ctx.shapes.OfType<ShapeWorkflow>().Where(sh => sh.type == EShapeTypes.SubType.xWorkflowBegin);

                        var workflowEndBox = ctx.shapes.OfType<ShapeWorkflow>().FirstOrDefault(p => p.type == EShapeTypes.SubType.xWorkflowEnd);
                        if (workflowEndBox == null)
                        {
                            foreach (var rs in workflowBeginBoxes)
                            {
                                var err_decription = string.Format("'Begin' can't be declared without the 'End'.");
                                errors.Add(new ValidationError() { shape = rs, err_code = err_code, err_level = err_level, err_decription = err_decription });
                            }
                        }
                    }

                    {
                        int err_code = 2003;
                        int err_level = 0;

                        // Rules 2003 and 2004 apply only to worksheets of type WORKFLOW, and a
                        // null worksheet skips them.
                        if (ctx.myws != null && ctx.myws.xtype == SolmeNex.Interfaces.WorkSheetType.WORKFLOW)
                        {
                            // Only the first Begin found is checked here; outgoing connections of
                            // any other Begin shape are not examined by this rule.
                            var commonWFRealationValidator_dest = ctx.shapes.OfType<ShapeWorkflow>().FirstOrDefault(p => p.type == EShapeTypes.SubType.xWorkflowBegin);

                            if (commonWFRealationValidator_dest != null)
                            {
                                var cns = ctx.conns.Where(cn => cn.fromObj == commonWFRealationValidator_dest).ToList();
                                foreach (var cn in cns)
                                {
                                    // A target passes only if it is a ShapeWorkflow of one of the
                                    // six connector subtypes; anything else, including a shape
                                    // that is not a workflow shape, fails.
                                    if (!(cn.toObj is ShapeWorkflow) || (((ShapeWorkflow)cn.toObj).type != EShapeTypes.SubType.xFileTransfer && ((ShapeWorkflow)cn.toObj).type != EShapeTypes.SubType.xFTPTransfer && ((ShapeWorkflow)cn.toObj).type != EShapeTypes.SubType.xMessagingJMS && ((ShapeWorkflow)cn.toObj).type != EShapeTypes.SubType.xMessagingMQ && ((ShapeWorkflow)cn.toObj).type != EShapeTypes.SubType.xSharedDatabase && ((ShapeWorkflow)cn.toObj).type != EShapeTypes.SubType.xSharedWebService))
                                    {
                                        var err_decription = string.Format("'Begin' of the Task can send dataflow only to CONNECTOR object.");
                                        // Each bad connection adds a pair of errors, one on Begin
                                        // and one on the target, so Begin can collect several
                                        // copies of the same message.
                                        errors.Add(new ValidationError() { shape = commonWFRealationValidator_dest, err_code = err_code, err_level = err_level, err_decription = err_decription });

                                        errors.Add(new ValidationError() { shape = cn.toObj as Shape, err_code = err_code, err_level = err_level, err_decription = err_decription });
                                    }
                                }
                            }
                        }
                    }

                    {
                        int err_code = 2004;
                        int err_level = 0;

                        if (ctx.myws != null && ctx.myws.xtype == SolmeNex.Interfaces.WorkSheetType.WORKFLOW)
                        {
                            // Connector shapes are the workflow subtypes file transfer, FTP
                            // transfer, MQ, JMS, shared database and shared web service, the same
                            // set that rule 2003 accepts as targets.
                            var db_dest = ctx.shapes.OfType<ShapeWorkflow>().Where(sh => sh.type == EShapeTypes.SubType.xFileTransfer || sh.type == EShapeTypes.SubType.xFTPTransfer || sh.type == EShapeTypes.SubType.xMessagingMQ || sh.type == EShapeTypes.SubType.xMessagingJMS || sh.type == EShapeTypes.SubType.xSharedDatabase || sh.type == EShapeTypes.SubType.xSharedWebService);

                            foreach (var sh in db_dest)
                            {
                                var cns = ctx.conns.Where(cn => cn.toObj == sh);
                                foreach (var cn in cns)
                                {
                                    // Any incoming connection whose source is not a workflow Begin
                                    // is flagged; a connection from any Begin shape passes, not
                                    // only from the first one checked by rule 2003.
                                    if (!(cn.fromObj is ShapeWorkflow && ((ShapeWorkflow)cn.fromObj).type == EShapeTypes.SubType.xWorkflowBegin))
                                    {
                                        var err_decription = string.Format("Only 'Begin' of the Task can send dataflow to CONNECTOR object.");
                                        // The source and the connector each get a 2004 error with
                                        // its own wording, so a single wrong link yields two
                                        // entries.
                                        errors.Add(new ValidationError() { shape = cn.fromObj as Shape, err_code = err_code, err_level = err_level, err_decription = err_decription });

                                        err_decription = string.Format("Any CONNECTOR object can receive dataflow only from 'Begin' of the Task.");
                                        errors.Add(new ValidationError() { shape = sh, err_code = err_code, err_level = err_level, err_decription = err_decription });
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
