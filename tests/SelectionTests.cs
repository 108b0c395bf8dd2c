/*
 * Tests the HTML advanced selection engine on Razor views written to a temporary site. Each test
 * opens a view through TestSite and takes the caret span the host reports from the marker. It then
 * drives ExpandSelection or ReduceSelection and compares the resulting spans, or the text they
 * cover.
 */
using System.Linq;
using DevExpress.CodeRush.Foundation.Selection;
using HostStandIn;
using Microsoft.CodeAnalysis.Text;
using NUnit.Framework;

namespace Tests {
	[TestFixture]
	public class SelectionTests {
		/// <summary>
		/// Single throws unless exactly one exported engine reports the language "HTML".
		/// </summary>
		static IAdvancedSelectionEngine Engine(EditorHost host) {
			return host.GetExports<IAdvancedSelectionEngine>().Single(e => e.GetLanguage() == "HTML");
		}

		[TestCase("index.cshtml", "<ul>\n  <l[||]i>Item</li>\n</ul>", "li", "<li>", "<li>Item</li>", "\n  <li>Item</li>\n", "<ul>\n  <li>Item</li>\n</ul>")]
		[TestCase("index.cshtml", "<a class=\"x[||]y\" id=z>", "xy", "\"xy\"", "class=\"xy\"", "class=\"xy\" id=z")]
		[TestCase("index.cshtml", "<p>x</p>\n@{ var a[||]b = 1; }", "ab", "ab = 1", "var ab = 1", "var ab = 1;", "{ var ab = 1; }", "@{ var ab = 1; }")]
		[TestCase("index.vbhtml", "<p>x</p>\n@Code\n    Dim a[||]b = 1\nEnd Code", "ab", "ab = 1", "Dim ab = 1", "Code\n    Dim ab = 1\nEnd Code", "@Code\n    Dim ab = 1\nEnd Code")]
		[TestCase("index.cshtml", "<p><!-- a[||]b --></p>", "<!-- ab -->")]
		[TestCase("index.cshtml", "<p>a[||]b</p>", "ab", "<p>ab</p>", "<p>ab</p>")]
		public void ExpandsStepByStep(string fileName, string source, params string[] steps) {
			using(var host = TestSite.Open("views/home/" + fileName, source)) {
				// Spans are checked against the file as written to disk, not against the marked-up
				// source.
				string text = System.IO.File.ReadAllText(host.FilePath);
				var engine = Engine(host);
				TextSpan selection = host.SelectionSpan;
				foreach(string step in steps) {
					// Each step expands the previous result, so the expected steps must be listed
					// from innermost to outermost.
					selection = engine.ExpandSelection(host, selection);
					Assert.AreEqual(step, text.Substring(selection.Start, selection.Length));
				}
			}
		}

		[Test]
		public void ReduceStepsBackThroughTheSavedSelections() {
			using(var host = TestSite.Open("views/home/index.cshtml", "<p>one [||]two</p>")) {
				var engine = Engine(host);
				TextSpan caret = host.SelectionSpan;
				// Before any expansion, reducing (0, 5) returns the same span.
				Assert.AreEqual(new TextSpan(0, 5), engine.ReduceSelection(host, new TextSpan(0, 5)));
				TextSpan text = engine.ExpandSelection(host, caret);
				TextSpan element = engine.ExpandSelection(host, text);
				// The caret sits at offset 7, after "<p>one ", and the first step covers offsets 3
				// to 10, which is "one two".
				Assert.AreEqual(new TextSpan(3, 7), text);
				Assert.AreEqual(text, engine.ReduceSelection(host, element));
				Assert.AreEqual(caret, engine.ReduceSelection(host, text));
				Assert.AreEqual(caret, engine.ReduceSelection(host, caret));
			}
		}

		[Test]
		public void LeavesTheSelectionOfAFileWithoutTree() {
			using(var host = TestSite.Open("views/home/index.cshtml", "<p>[||]x</p>")) {
				// Nothing was written at this path, so there is no tree and the span comes back
				// unchanged.
				host.Open(host.FilePath + ".missing", new TextSpan(3, 0));
				Assert.AreEqual(new TextSpan(3, 0), Engine(host).ExpandSelection(host, new TextSpan(3, 0)));
			}
		}
	}
}
