/*
 * Checks how the test helper files its inputs. .cshtml files and nameless text go to the markup
 * list, the nameless text under the default HTML name, and .cs and .vb files go to the code list.
 * Each list keeps the order the files were added, and selection markers are stripped out.
 */
using DevExpress.CodeAnalysis.Html.Tests;
using Microsoft.CodeAnalysis.Text;
using NUnit.Framework;

namespace Tests {
	[TestFixture]
	public class HtmlFilesTestHelperTests {
		[Test]
		public void SortsFilesByExtensionAndTakesTheLastSelection() {
			var helper = new HtmlFilesTestHelper();
			helper.Reset();
			helper.AddFile("index.cshtml", "<p>[|x|]</p>");
			helper.AddFile("Home.cs", "class [||]Home {}");
			helper.AddFile("<div></div>");
			helper.AddFile("Plain.vb", "Class Plain\nEnd Class");
			CollectionAssert.AreEqual(new[] { "index.cshtml", HtmlFilesTestHelper.DefaultHtmlFileName }, helper.GetMarkupFileNames());
			CollectionAssert.AreEqual(new[] { "Home.cs", "Plain.vb" }, helper.GetCodeFileNames());
			CollectionAssert.AreEqual(new[] { "<p>x</p>", "<div></div>" }, helper.GetMarkupFiles());
			Assert.AreEqual("class Home {}", helper.GetCodeFiles()[0]);
			// The active file is the one whose marker was added last: Home.cs, with a caret at 6,
			// right after "class ".
			Assert.AreEqual("Home.cs", helper.GetActiveFileName(out TextSpan caret));
			Assert.AreEqual(new TextSpan(6, 0), caret);

			// A name that differs only in case replaces the earlier file in its slot and becomes
			// active, here with a one-character selection at 3.
			helper.AddFile("INDEX.cshtml", "<b>[|y|]</b>");
			CollectionAssert.AreEqual(new[] { "<b>y</b>", "<div></div>" }, helper.GetMarkupFiles());
			Assert.AreEqual("INDEX.cshtml", helper.GetActiveFileName(out TextSpan selection));
			Assert.AreEqual(new TextSpan(3, 1), selection);
		}
	}
}
