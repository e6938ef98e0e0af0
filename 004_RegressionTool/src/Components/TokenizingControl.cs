/*
 * A RichTextBox that turns comma-terminated entries in the caret's paragraph into inline tokens.
 * On every text change it reads the caret's run back to its start, drops repeated comma-separated
 * entries, and asks TokenMatcher for a token for each entry plus a trailing comma. It swaps
 * matched text for an InlineUIContainer rendered with TokenTemplate. ReplaceText, AddNewToken and
 * ReplaceTextWithToken detach OnTokenTextChanged while they change inlines, so their own edits do
 * not re-enter it. Each token's Tag keeps its source text in upper case, which RemoveToken matches
 * against.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RegressionTool.Components.Scheduler;

namespace RegressionTool.Components
{
    public class TokenizingControl : RichTextBox
    {
        public DataTemplate TokenTemplate
        {
            get { return (DataTemplate)GetValue(TokenTemplateProperty); }
            set { SetValue(TokenTemplateProperty, value); }
        }
        public static readonly DependencyProperty TokenTemplateProperty = DependencyProperty.Register("TokenTemplate", typeof(DataTemplate), typeof(TokenizingControl));
        /// <summary>
        /// Maps entry text to a token object, or to null when the text is no token; while it is
        /// null, the change handler and AddNewToken create no tokens.
        /// </summary>
        public Func<string, object> TokenMatcher { get; set; }

        public TokenizingControl()
        {
            TextChanged += OnTokenTextChanged;
        }

        /// <summary>
        /// Looks only at the first run in the caret's paragraph ending with text, and changes it
        /// only when its whole text equals text. Inlines.Add appends the new Run at the end of the
        /// paragraph, not where the old run stood.
        /// </summary>
        public void ReplaceText(string text, string newtext)
        {
            Paragraph p = CaretPosition.Paragraph;

            if (p != null)
            {
                Run run = p.Inlines.FirstOrDefault(inline =>
                {
                    Run rn = inline as Run;

                    return rn != null && rn.Text.EndsWith(text) && !string.IsNullOrWhiteSpace(rn.Text) && rn.Text.Length > 0;
                }) as Run;

                if (run != null)
                {
                    if (run.Text == text)
                    {
                        TextChanged -= OnTokenTextChanged;
                        p.Inlines.Remove(run);
                        p.Inlines.Add(newtext);
                        TextChanged += OnTokenTextChanged;
                    }
                }
            }
        }

        private void OnTokenTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text from the caret back to the start of the run it sits in.
            string match = CaretPosition.GetTextInRun(LogicalDirection.Backward);

            string[] arr = match.Split(',');

            // Deduplication runs only when a comma is present; a,b,a, splits to a, b, a and an
            // empty piece, and is rewritten as a,b,.
            if (arr.Length > 1)
            {
                arr = arr.Distinct().ToArray();

                ReplaceText(match, string.Join(",", arr));
            }
            foreach (string item in arr)
            {
                // The empty last piece left by a trailing comma is skipped. Each other piece is
                // looked up with a comma appended, so only text followed by a comma in the run can
                // be found by ReplaceTextWithToken.
                if (string.IsNullOrEmpty(arr.Last()) && item == arr.Last())
                    continue;

                if (TokenMatcher != null)
                {
                    object token = TokenMatcher.Invoke(item + ",");
                    if (token != null)
                    {
                        ReplaceTextWithToken(item + ",", token);
                    }
                }

            }
        }

        /// <summary>
        /// Puts a token before the first run ending with the given text; any text before the match
        /// stays as a new run.
        /// </summary>
        public void AddNewToken(string text, string lookupText)
        {
            if (TokenMatcher != null)
            {
                object token = TokenMatcher.Invoke(lookupText);
                if (token != null)
                {
                    // Detached only once a token exists, and reattached at the end of this block,
                    // so the whole edit runs without the handler.
                    TextChanged -= OnTokenTextChanged;
                    Paragraph para = CaretPosition.Paragraph;
                    if (para != null)
                    {
                        Run run = para.Inlines.FirstOrDefault(inline =>
                        {
                            Run rn = inline as Run;

                            return rn != null && rn.Text.EndsWith(text) && !string.IsNullOrWhiteSpace(rn.Text) && rn.Text.Length > 0;
                        }) as Run;

                        if (run != null)
                        {
                            //because we delete the token in real time, we need to recreate the token
                            InlineUIContainer uiContainer = CreateTokenContainer(lookupText, token);
                            para.Inlines.InsertBefore(run, uiContainer);

                            //Find the specific split pieces, replace with the token, add the rest
                            if (run.Text == text)
                            {
                                para.Inlines.Remove(run);
                            }
                            else
                            {
                                //adds the rest of the words in the group back in
                                int indexOfSeparator = run.Text.Length - text.Length;
                                // For run foo,bar, and text bar, the prefix foo, becomes a new run
                                // placed before the token.
                                Run r = new Run(run.Text.Substring(0, indexOfSeparator));
                                para.Inlines.InsertBefore(uiContainer, r);
                                para.Inlines.Remove(run);
                            }
                        }
                    }

                    TextChanged += OnTokenTextChanged;
                }
            }
        }

        /// <summary>
        /// Works like AddNewToken, but uses the same text for matching and for the tag, and the run
        /// only needs more than one character. TokenMatcher is invoked without a null check and its
        /// result is used even when null, and OnTokenTextChanged stays attached during the edit.
        /// </summary>
        public void AddTextWithToken(string inputText)
        {
            Paragraph para = CaretPosition.Paragraph;
            if (para != null)
            {
                Run run = para.Inlines.FirstOrDefault(inline =>
                {
                    Run rn = inline as Run;

                    return rn != null && rn.Text.EndsWith(inputText) && rn.Text.Length > 1;
                }) as Run;

                if (run != null)
                {
                    object token = TokenMatcher.Invoke(inputText);

                    InlineUIContainer uiContainer = CreateTokenContainer(inputText, token);
                    para.Inlines.InsertBefore(run, uiContainer);

                    //Find the specific split pieces, replace with the token, add the rest
                    if (run.Text == inputText)
                    {
                        para.Inlines.Remove(run);
                    }
                    else
                    {
                        //adds the rest of the words in the group back in
                        int indexOfSeparator = run.Text.Length - inputText.Length;
                        Run r = new Run(run.Text.Substring(0, indexOfSeparator));
                        para.Inlines.InsertBefore(uiContainer, r);
                        para.Inlines.Remove(run);
                    }
                }
            }
        }

        /// <summary>
        /// Matches with Contains rather than EndsWith, so the entry may sit in the middle of a run;
        /// the text before and after it is kept as new runs.
        /// </summary>
        private void ReplaceTextWithToken(string inputText, object token)
        {
            TextChanged -= OnTokenTextChanged;

            Paragraph para = CaretPosition.Paragraph;
            if (para != null)
            {
                Run run = para.Inlines.FirstOrDefault(inline =>
                {
                    Run rn = inline as Run;

                    return rn != null && rn.Text.Contains(inputText) && !string.IsNullOrWhiteSpace(rn.Text) && rn.Text.Length > 0;
                }) as Run;

                if (run != null)
                {
                    InlineUIContainer uiContainer = CreateTokenContainer(inputText, token);
                    para.Inlines.InsertBefore(run, uiContainer);

                    //Find the specific split pieces, replace with the token, add the rest
                    if (run.Text == inputText)
                    {
                        para.Inlines.Remove(run);
                    }
                    else
                    {
                        //adds the rest of the words in the group back in
                        int indexOfSeparator = run.Text.IndexOf(inputText) + inputText.Length;
                        // For run ab,cd,ef and entry cd, the index after the match is 3 + 3 = 6,
                        // so ef goes after the run and the first 6 - 3 chars, ab, go before the
                        // token. When the entry starts the run, no prefix run is added.
                        Run r = new Run(run.Text.Substring(indexOfSeparator));
                        para.Inlines.InsertAfter(run, r);
                        if (indexOfSeparator > inputText.Length)
                            para.Inlines.InsertBefore(uiContainer, new Run(run.Text.Substring(0, indexOfSeparator - inputText.Length)));
                        para.Inlines.Remove(run);
                    }
                }
            }
            TextChanged += OnTokenTextChanged;
        }

        /// <summary>
        /// Because the tag is upper-cased, RemoveToken must be given the upper-case text.
        /// </summary>
        private InlineUIContainer CreateTokenContainer(string inputText, object token)
        {
            ContentPresenter contentPresenter = new ContentPresenter() { Content = token, ContentTemplate = TokenTemplate };
            return new InlineUIContainer(contentPresenter) { BaselineAlignment = BaselineAlignment.TextBottom, Tag = inputText.ToUpper() };
        }

        /// <summary>
        /// Removes the first token whose tag, with commas stripped, equals content exactly, so tag
        /// ABC, matches ABC. Returning right after the removal keeps the foreach from advancing
        /// over the changed collection. Any exception, such as one from a token with a null Tag, is
        /// swallowed.
        /// </summary>
        public void RemoveToken(string content)
        {
            try
            {
                if (CaretPosition.Paragraph != null)
                {
                    InlineCollection inlines = CaretPosition.Paragraph.Inlines;

                    foreach (var item in inlines)
                    {
                        InlineUIContainer use = item as InlineUIContainer;

                        if (use != null)
                            if (use.Tag.ToString().Replace(",", "").Equals(content))
                            {
                                CaretPosition.Paragraph.Inlines.Remove(use);
                                return;
                            }
                    }
                }
            }
            catch { return; }
        }
    }
}
