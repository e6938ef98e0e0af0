/*
 * Checks the text encoding that turns plain text into an "EXPR#" expression and back, and the XSLT
 * expression checker's error count and function detection. It also covers how PackageBuilder
 * merges package XML strings into one package and how Packages2CSV writes package fields as CSV
 * rows.
 */
using System.Linq;
using EJMExprExtensionMethods;
using SolmeNex.ExecuteAndValidateExpression;
using SolmeNex.Export;
using Xunit;

namespace RegressionTool.Tests
{
    public class SolmeNexViewsTests
    {
        [Theory]
        [InlineData("a:b!c|d", @"a\5C3Ab\5C21c\7Cd")]
        [InlineData("plain", "plain")]
        public void EncodeCharactersEscapesTheExpressionSeparators(string text, string encoded)
        {
            // As the data shows, ':' becomes \5C3A, '!' becomes \5C21 and '|' becomes \7C.
            // Text2Expression gives the same encoding behind an "EXPR#" prefix.
            Assert.Equal(encoded, ToolkitControlsExtensions.EncodeCharacters(text));
            Assert.Equal("EXPR#" + encoded, ToolkitControlsExtensions.Text2Expression(text));
        }

        [Theory]
        [InlineData(@"EXPR#a\5C3Ab\5C21c\7Cd", "a:b!c|d")]
        [InlineData(@"expr#a\5c3ab", "a:b")]
        [InlineData(@"a\7cb", "a|b")]
        public void Expression2TextDecodesCodesOfAnyCaseAndDropsThePrefix(string expression, string text)
        {
            // Decoding accepts lower-case codes and a lower-case prefix, and it also decodes text
            // that has no prefix.
            Assert.Equal(text, ToolkitControlsExtensions.Expression2Text(expression));
        }

        [Theory]
        [InlineData("count(/a/b)")]
        [InlineData("concat(:first:, |second|)")]
        [InlineData("plain text (")]
        [InlineData(null)]
        public void CheckXSLTExpressionAcceptsValidOrUncheckedText(string expression)
        {
            string errors = "";
            // Null, separators inside a function call, and the unbalanced "plain text (" all give
            // 0 errors and an empty error text.
            Assert.Equal(0, XSLTValidator.CheckXSLTExpression(expression, ref errors));
            Assert.Equal("", errors);
        }

        [Fact]
        public void CheckXSLTExpressionReportsAnXPathError()
        {
            string errors = "";
            // A truncated path inside a function call counts as one error and fills the error
            // text.
            Assert.Equal(1, XSLTValidator.CheckXSLTExpression("count(/a/", ref errors));
            Assert.NotEqual("", errors);
        }

        [Theory]
        [InlineData("concat(a,b)", true)]
        [InlineData("x concat(a,b)", false)]
        [InlineData("concatenate", false)]
        public void IsXSLTFunctionWantsAKnownFunctionCallAtTheStart(string text, bool expected)
        {
            // Only a known function name with its opening parenthesis at the very start counts.
            // Text before it, or a longer word such as "concatenate", fails.
            Assert.Equal(expected, XSLTValidator.IsXSLTFunction(text));
        }

        [Fact]
        public void PackageBuilderMergesPackagesWithoutRepeatsAndKeepsTheDescription()
        {
            var builder = new PackageBuilder("Main_Package", false);
            builder.ParseFromDataStrings(new System.Collections.Generic.Dictionary<string, string>
            {
                { "a.pkg", "<package name='a'><rules><rule>r1</rule></rules><ruleset>s1</ruleset></package>" },
                { "b.pkg", "<package name='b'><rules><rule>r1</rule><rule>r2</rule></rules></package>" }
            }, false);
            builder.SetDescription("nightly");

            // The merged root takes the builder's name and skip-stream-path "0". Rule r1 appears
            // once although both inputs hold it, the ruleset moves under main_info, and the
            // description becomes its own element.
            var root = builder.package.Root;
            Assert.Equal("Main_Package", (string)root.Attribute("name"));
            Assert.Equal("0", (string)root.Attribute("skip-stream-path"));
            Assert.Equal(new[] { "r1", "r2" }, root.Element("rules").Elements("rule").Select(r => r.Value));
            Assert.Equal("s1", root.Element("main_info").Element("ruleset").Value);
            Assert.Equal("nightly", root.Element("description").Value);
        }

        [Fact]
        public void ParseFromDataStringsMergesAPackageThisBuilderWrote()
        {
            var first = new PackageBuilder("Main_Package", false);
            first.ParseFromDataStrings(new System.Collections.Generic.Dictionary<string, string> { { "a.pkg", "<package name='a'><rules><rule>r1</rule></rules></package>" } }, false);
            var again = new PackageBuilder("Top", false);
            // A package this builder wrote can itself be an input. Its rules carry over, and the
            // earlier package name "a" is kept in a nested package element.
            again.ParseFromDataStrings(new System.Collections.Generic.Dictionary<string, string> { { "Main_Package.pkg", first.package.ToString() } }, false);

            Assert.NotNull(again.package);
            Assert.Equal(new[] { "r1" }, again.package.Root.Element("rules").Elements("rule").Select(r => r.Value));
            Assert.Contains("a", again.package.Root.Descendants("package").Select(p => p.Value));
        }

        [Fact]
        public void ParseFromDataStringsSetsTheBuiltPackagesSkipStreamPath()
        {
            var builder = new PackageBuilder("Main_Package");
            builder.ParseFromDataStrings(new System.Collections.Generic.Dictionary<string, string> { { "a.pkg", "<package name='a' skip-stream-path='1'><rules><rule>r1</rule></rules></package>" } }, false);

            // The input's skip-stream-path of 1 does not carry over; the built package gets "0".
            Assert.Equal("0", (string)builder.package.Root.Attribute("skip-stream-path"));
        }

        [Fact]
        public void Packages2CSVWritesOneRowAPackageInParameterOrder()
        {
            // Each package string gives one CSV row, with fields in PackageParameters order.
            string csv = PackageBuilder.Packages2CSV(new[]
            {
                "<package><description> d </description><fld name='Msg Stream Title'>T</fld><fld name='Msg Stream Id'>7</fld><fld name='Stream Parameters'>&lt;P/&gt;</fld></package>",
                "<package/>"
            });

            var rows = csv.Split(new[] { "\r\n", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(2, rows.Length);
            // The stream id comes before the title, and missing fields leave empty columns. Angle
            // brackets in Stream Parameters are written as @lt and @gt.
            Assert.StartsWith("7,T,,,,,,@ltP/@gt,", rows[0]);
            // The row ends with the trimmed description and a final 0.
            Assert.EndsWith(",d,0", rows[0]);
            // An empty package still gives a row: PackageParameters.Length + 1 commas, then "0".
            Assert.Equal(new string(',', PackageBuilder.PackageParameters.Length + 1) + "0", rows[1]);
        }
    }
}
