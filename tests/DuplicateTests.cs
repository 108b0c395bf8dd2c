/*
 * Drives the HTML selection engine's duplicate commands on views opened through the test site. The
 * helper picks the one engine whose language is "HTML", rereads the view from disk for the
 * context's text, and runs either the line or the selection command. The tests compare the
 * returned text and insertion position, and also check the duplicate-code pattern on Razor tokens
 * directly.
 */
using System.IO;
using System.Linq;
using DevExpress.CodeAnalysis.Html;
using DevExpress.CodeAnalysis.Html.Features.Selection;
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeAnalysis.Selection;
using DevExpress.CodeRush.Foundation.Selection;
using HostStandIn;
using Microsoft.CodeAnalysis.Text;
using NUnit.Framework;

namespace Tests {
	[TestFixture]
	public class DuplicateTests {
		static DuplicatedCode Duplicate(EditorHost host, bool line) {
			var engine = host.GetExports<IAdvancedSelectionEngine>().Single(e => e.GetLanguage() == "HTML");
			var context = new DuplicateCodeContext(host, SourceText.From(File.ReadAllText(host.FilePath)), host.SelectionSpan);
			return line ? engine.DuplicateLine(context) : engine.DuplicateSelection(context);
		}

		/// <summary>
		/// A number in the copy steps by the gap from the like line above: 1 then 2 gives 3, 3 then
		/// 5 gives 7, and index 2 after index 1 in a Razor expression gives 3. With no like line
		/// above, even when one follows, the number is copied unchanged.
		/// </summary>
		[TestCase("index.cshtml", "<ul>\n    <li>Item 1</li>\n    <li>Item [||]2</li>\n</ul>", "\n    <li>Item 3</li>")]
		[TestCase("index.cshtml", "<ul>\n<li>Item 1</li>\n<li>Item 3</li>\n<li>It[||]em 5</li>\n</ul>", "\n<li>Item 7</li>")]
		[TestCase("index.cshtml", "<ul>\n<li>Item [||]1</li>\n</ul>", "\n<li>Item 1</li>")]
		[TestCase("index.cshtml", "<ul>\n<li>Item [||]1</li>\n<li>Item 2</li>\n</ul>", "\n<li>Item 1</li>")]
		[TestCase("index.cshtml", "@{ var items = new[] { 1, 2, 3 }; }\n<ol>\n<li>@items[1]</li>\n<li>@items[[||]2]</li>\n</ol>", "\n<li>@items[3]</li>")]
		[TestCase("index.vbhtml", "@Code\nDim phones = {1, 2, 3}\nEnd Code\n<ul>\n<li>@phones(0)</li>\n<li>@phones([||]1)</li>\n</ul>", "\n<li>@phones(2)</li>")]
		public void DuplicatesTheLineAfterIt(string fileName, string source, string copy) {
			using(var host = TestSite.Open("views/home/" + fileName, source)) {
				var duplicated = Duplicate(host, true);
				Assert.AreEqual(copy, duplicated.Text);
				// The copy starts with a line break and is inserted at the first line break after
				// the caret, that is, at the end of the caret's line.
				Assert.AreEqual(File.ReadAllText(host.FilePath).IndexOf('\n', host.SelectionSpan.Start), duplicated.Position);
			}
		}

		[Test]
		public void DuplicatesASelectedElementAfterItsLikeSibling() {
			using(var host = TestSite.Open("views/home/index.cshtml", "<p><b>1</b>[|<b>2</b>|]</p>")) {
				// A selected element that follows a like sibling is copied with its number
				// stepped, and it goes right at the end of the selection.
				var duplicated = Duplicate(host, false);
				Assert.AreEqual("<b>3</b>", duplicated.Text);
				Assert.AreEqual(host.SelectionSpan.End, duplicated.Position);
			}
		}

		[Test]
		public void PatternReadsRazorTokensOutsideTheEmbeddedCodeAndInItsTrivia() {
			var codes = SyntaxFactory.ParseTree(SourceText.From("<p>@x</p>@{ var a = 1; /* one */ }"), "test.cshtml").Root.DescendantNodes().OfType<RazorCodeSyntax>().ToArray();
			var pattern = new HtmlDuplicateCodePattern((t, m, l) => "", (t, m, l) => "");
			Assert.IsTrue(pattern.IsFirstInParentNode(codes[0].TransitionToken));
			Assert.IsFalse(pattern.IsLastInParentNode(codes[0].TransitionToken));
			// The comment inside the code block is one code token, and splitting it gives a single
			// comment part that duplication never changes.
			var comment = pattern.SplitToken(codes[1].CodeTokens.Single(t => t.Text == "/* one */"), null).Single();
			Assert.AreEqual(PartType.Comment, comment.PartType);
			Assert.AreEqual(ChangePossibility.None, comment.ChangePossibility);
		}

		[Test]
		public void DuplicatesNothingForASelectionWithoutTokens() {
			// An empty selection between two elements covers no token, so duplicating it gives
			// null.
			using(var host = TestSite.Open("views/home/index.cshtml", "<p><b>1</b>[||]<b>2</b></p>"))
				Assert.IsNull(Duplicate(host, false));
		}
	}
}
