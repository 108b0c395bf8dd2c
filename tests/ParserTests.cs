/*
 * Tests the HTML and Razor parser through SyntaxFactory. Every parse gives the input text back
 * whole, and broken markup yields missing tokens rather than lost text. The trees answer
 * Roslyn-like queries over nodes, tokens, siblings and lines. A .cshtml path gives C# as the
 * embedded language and .html none, and the last test reaches the parser through the language
 * service that the assembly exports.
 */
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using DevExpress.CodeAnalysis.Html;
using DevExpress.CodeAnalysis.Html.Syntax;
using Microsoft.CodeAnalysis.Text;
using NUnit.Framework;

namespace Tests {
	[TestFixture]
	public class ParserTests {
		static SyntaxTree Parse(string text, string path = "test.cshtml") {
			return SyntaxFactory.ParseTree(SourceText.From(text), path);
		}

		[Test]
		public void ParsesCsHtmlAndGivesTheTextBack() {
			const string view = "@{\n    var count = 3;\n}\n<!-- note -->\n<ul class=\"items\" id=main>\n    <li>@count</li>\n</ul>\n<br/>\n@functions {\n    int Twice(int x) { return x * 2; }\n}\n@* done *@\n";
			var root = Parse(view).Root;
			Assert.AreEqual(view, root.ToFullString());
			// Only the non-text top-level children are compared: the code block, the HTML comment,
			// the ul element, <br/> as an empty element, the functions block as a directive and
			// the Razor comment, in document order.
			CollectionAssert.AreEqual(new[] { SyntaxKind.RazorCode, SyntaxKind.Comment, SyntaxKind.Element, SyntaxKind.EmptyElement, SyntaxKind.RazorDirective, SyntaxKind.RazorComment },
				root.Children.Where(n => n.Kind != SyntaxKind.Text).Select(n => n.Kind));
			var attributes = root.DescendantNodes().OfType<AttributeSyntax>().ToArray();
			// A quoted value is a string node whose Value holds the text between the quotes; an
			// unquoted value prints as its bare text.
			Assert.AreEqual("items", ((StringSyntax)attributes[0].Value).Value.ToString());
			Assert.AreEqual("main", attributes[1].Value.ToString());
			// The code tokens of @count leave out the "@" transition, so the single token is the
			// name.
			Assert.AreEqual("count", root.DescendantNodes().OfType<ElementSyntax>().Last().Content.OfType<RazorCodeSyntax>().Single().CodeTokens.Single().Text);
		}

		[Test]
		public void ParsesVisualBasicAndHtml() {
			const string vb = "@Code\n    Dim x = 1\nEnd Code\n<p>@x</p>";
			var vbRoot = SyntaxFactory.ParseDocument(SourceText.From(vb), "Visual Basic");
			Assert.AreEqual(vb, vbRoot.ToFullString());
			// Here every child is compared, so the line break after End Code appears as a text
			// node between the code block and the paragraph.
			CollectionAssert.AreEqual(new[] { SyntaxKind.RazorCode, SyntaxKind.Text, SyntaxKind.Element }, vbRoot.Children.Select(n => n.Kind));
			var html = Parse("<p>a</p>", "test.html");
			// A .html path gives a tree with no embedded language, and a lone element is the
			// root's only child.
			Assert.IsNull(html.EmbeddedLanguageName);
			Assert.AreEqual(SyntaxKind.Element, html.Root.Children.Single().Kind);
		}

		[Test]
		public void RecoversFromBrokenMarkup() {
			const string text = "<div><p>text</div>\n<p>a</span>\n<a href=\"x>y";
			var root = Parse(text).Root;
			Assert.AreEqual(text, root.ToFullString());
			// The unclosed <p> gets an end tag whose name token is missing, while </div> closes
			// the div. The stray </span> becomes a top-level end tag node, and the unterminated
			// quote leaves the string's end quote missing.
			var div = (ElementSyntax)root.Children[0];
			var unclosed = div.Content.OfType<ElementSyntax>().Single();
			Assert.IsTrue(unclosed.EndTag.NameToken.IsMissing);
			Assert.AreEqual("div", div.EndTag.NameToken.Text);
			Assert.AreEqual("span", root.Children.OfType<EndTagSyntax>().Single().NameToken.Text);
			var value = (StringSyntax)root.DescendantNodes().OfType<AttributeSyntax>().Single().Value;
			Assert.IsTrue(value.EndQuoteToken.IsMissing);

			// An unclosed comment takes in the rest of the text, so the whole input is one comment
			// node with its closing token missing.
			var comment = (CommentSyntax)Parse("<!-- open\n<p>x</p>").Root.Children.Single();
			Assert.IsTrue(comment.MinusMinusGreaterThanToken.IsMissing);
		}

		[Test]
		public void ReadsAnAttributeWithoutValueBeforeAnother() {
			var startTag = (StartTagSyntax)Parse("<input disabled value=1>").Root.DescendantNodes().First(n => n.Kind == SyntaxKind.StartTag);
			CollectionAssert.AreEqual(new[] { "disabled", "value" }, startTag.Attributes.Select(a => a.NameToken.Text));
			// A name with no "=" gets an attribute whose equals token is missing, and the next
			// name starts a new attribute.
			Assert.IsTrue(startTag.Attributes[0].EqualsToken.IsMissing);
			Assert.AreEqual("1", startTag.Attributes[1].Value.ToString());
		}

		[TestCase("<a href = x>l</a>\n<p>z</p>", "x")]
		[TestCase("<a title=\"a@(x)\">l</a>\n<p>z</p>", "\"a\"")]
		public void EndsAnAttributeValueWhereItsTagGoesOn(string text, string value) {
			var root = Parse(text).Root;
			// In both cases the value ends inside the start tag, and the parse goes on to the line
			// break text and the second element. With spaces around "=" the value is x; the quoted
			// value with a Razor expression is expected to print as "a" in quotes.
			CollectionAssert.AreEqual(new[] { SyntaxKind.Element, SyntaxKind.Text, SyntaxKind.Element }, root.Children.Select(n => n.Kind));
			var element = (ElementSyntax)root.Children[0];
			Assert.AreEqual(value, element.StartTag.Attributes.Single().Value.ToString());
			Assert.AreEqual("l", element.Content.Single().ToString());
		}

		/// <summary>
		/// Only elements and text are overridden; any other node falls to the base visit, which the
		/// test expects to return null.
		/// </summary>
		class KindVisitor : HtmlSyntaxVisitor<string> {
			public override string VisitElement(ElementSyntax element) => "element";
			public override string VisitText(TextSyntax text) => "text";
		}

		[Test]
		public void QueriesTheTree() {
			const string text = "<div>\n  <p>one</p>\n  <p>two</p>\n</div>";
			var root = Parse(text, "test.html").Root;
			var div = (ElementSyntax)root.Children[0];
			var paragraphs = div.Content.OfType<ElementSyntax>().ToArray();
			// FindNode over two characters of "one" gives the paragraph's text node, and a span
			// past the end of the text gives null.
			Assert.AreSame(paragraphs[0].Content[0], root.FindNode(new TextSpan(text.IndexOf("one"), 2)));
			Assert.IsNull(root.FindNode(new TextSpan(text.Length, 1)));
			Assert.AreSame(div, paragraphs[0].FindCommonParent(paragraphs[1]));
			// Sibling steps pass through the text node between the paragraphs, so two steps lead
			// from one paragraph to the other. The div, the root's first child, has no previous
			// sibling.
			Assert.AreSame(paragraphs[1], paragraphs[0].NextSibling().NextSibling());
			Assert.AreSame(paragraphs[0], paragraphs[1].PreviousSibling().PreviousSibling());
			Assert.IsNull(div.PreviousSibling());
			Assert.AreEqual(new Microsoft.CodeAnalysis.Text.LinePosition(2, 2), root.SyntaxTree.GetLineSpan(paragraphs[1].Span).StartLinePosition);
			// These queries take whatever meets the span. From the second <p> to the first letter
			// of "two" gives the start tag's three tokens and the text. The span of "two" gives
			// the p element, its start tag, its text and its end tag, the tags only touching the
			// span, but not the div the query starts from.
			CollectionAssert.AreEqual(new[] { "<", "p", ">", "two" }, root.DescendantTokens(TextSpan.FromBounds(paragraphs[1].SpanStart, text.IndexOf("two") + 1)).Select(t => t.Text));
			CollectionAssert.AreEqual(new[] { SyntaxKind.Element, SyntaxKind.StartTag, SyntaxKind.Text, SyntaxKind.EndTag }, div.DescendantNodes(new TextSpan(text.IndexOf("two"), 3)).Select(n => n.Kind));
			var visitor = new KindVisitor();
			Assert.AreEqual("element", visitor.Visit(div));
			Assert.AreEqual("text", visitor.Visit(paragraphs[0].Content[0]));
			Assert.IsNull(visitor.Visit(div.StartTag));
		}

		[Test]
		public void FindNodeTakesTheOutermostNodeOfATieUnlessAskedForTheInnermost() {
			var root = Parse("<p>x</p>").Root;
			var element = root.Children.Single();
			// The root and its only element share one span, so by default FindNode returns the
			// root; passing true returns the element.
			Assert.AreSame(root, root.FindNode(element.Span));
			Assert.AreSame(element, root.FindNode(element.Span, true));
		}

		[Test]
		public void WalksTokensAcrossNodesAndLines() {
			const string text = "<ul\n  id=a\n  class=\"b\">\n<li>one</li>@* x\ny *@</ul>";
			var root = Parse(text).Root;
			var tokens = root.DescendantTokens().ToList();
			var open = tokens.First(t => t.Text == ">");
			// A line break between elements is a token of its own text node, so the token after
			// ">" is "\n" with another parent. The first token has no previous token and gives
			// default.
			var newLine = open.GetNextToken();
			Assert.AreEqual("\n", newLine.Text);
			Assert.AreNotSame(open.Parent, newLine.Parent);
			Assert.AreEqual(open, newLine.GetPreviousToken());
			Assert.AreEqual(default(DevExpress.CodeAnalysis.Html.SyntaxToken), tokens[0].GetPreviousToken());

			var className = tokens.First(t => t.Text == "class");
			// "class" and the "<" of <li> count as first in their lines, "ul" and ">" as last, and
			// "one" as neither. The Razor comment body is a single token spanning two lines.
			Assert.IsTrue(className.IsFirstInLine());
			Assert.IsFalse(tokens.First(t => t.Text == "one").IsFirstInLine());
			Assert.IsTrue(tokens.First(t => t.Text == "<" && t.SpanStart == text.IndexOf("<li>")).IsFirstInLine());
			Assert.IsTrue(tokens.First(t => t.Text == "ul").IsLastInLine());
			Assert.IsFalse(tokens.First(t => t.Text == "id").IsFirstInLine());
			Assert.IsTrue(open.IsLastInLine());
			Assert.IsFalse(tokens.First(t => t.Text == "one").IsLastInLine());
			Assert.IsTrue(tokens.Single(t => t.Text == " x\ny ").IsMultiline());
			Assert.IsFalse(className.IsMultiline());
		}

		[Test]
		public void LanguageServiceParsesTheFileItIsAskedFor() {
			// The service comes from a MEF container over the parser's assembly. GetDocument
			// parses the opened view with its marker removed, and it gives null both for a .vbhtml
			// sibling that was never opened and for the controller's .cs file.
			var service = new CompositionContainer(new AssemblyCatalog(typeof(IHtmlLanguageService).Assembly)).GetExportedValue<IHtmlLanguageService>();
			string path = TestSite.Open("views/index.cshtml", "<p>@x</p>[||]", "controllers/homecontroller.cs", "class HomeController { }").FilePath;
			var tree = service.GetDocument(path);
			Assert.AreEqual(path, tree.FilePath);
			Assert.AreEqual("C#", tree.EmbeddedLanguageName);
			Assert.AreEqual("<p>@x</p>", tree.Root.ToFullString());
			Assert.IsNull(service.GetDocument(Path.ChangeExtension(path, ".vbhtml")));
			Assert.IsNull(service.GetDocument(Path.Combine(Path.GetDirectoryName(path), "../controllers/homecontroller.cs")));
		}
	}
}
