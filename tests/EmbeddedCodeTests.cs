/*
 * Tests how Razor views map their embedded C# and Visual Basic onto generated Roslyn code. Parsing
 * alone gives each code piece a generated root whose offsets match the template. Binding needs a
 * compilation holding a tree for the view's path, and the code must sit inside a parameterless
 * Execute or ExecuteAsync. The Razor semantic models then resolve names declared in one piece and
 * used in later ones.
 */
using System;
using System.Linq;
using DevExpress.CodeAnalysis.Html;
using DevExpress.CodeAnalysis.Html.Syntax;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using NUnit.Framework;
using SyntaxTree = DevExpress.CodeAnalysis.Html.SyntaxTree;
using SyntaxFactory = DevExpress.CodeAnalysis.Html.SyntaxFactory;
using CSharpNodes = Microsoft.CodeAnalysis.CSharp.Syntax;
using VisualBasicNodes = Microsoft.CodeAnalysis.VisualBasic.Syntax;

namespace Tests {
	[TestFixture]
	public class EmbeddedCodeTests {
		[TestCase("test.cshtml", "<p>@{ var a = 1; }</p>", typeof(CSharpNodes.MethodDeclarationSyntax))]
		[TestCase("test.cshtml", "@functions {\n    int F() { return 1; }\n}", typeof(CSharpNodes.ClassDeclarationSyntax))]
		[TestCase("test.vbhtml", "<p>@a</p>", typeof(VisualBasicNodes.MethodBlockSyntax))]
		[TestCase("test.vbhtml", "@Code\n    Dim a = 1\nEnd Code", typeof(VisualBasicNodes.MethodBlockSyntax))]
		[TestCase("test.vbhtml", "@Functions\n    Function F() As Integer\n        Return 1\n    End Function\nEnd Functions", typeof(VisualBasicNodes.ClassBlockSyntax))]
		public void EmbeddedCodeRootLiesAtTheTemplateOffsets(string path, string text, Type rootType) {
			// Code blocks and expressions become a method in either language, while functions
			// blocks become a class. The root's full span starts at the first code token, and its
			// full text equals the template text at that span, so offsets in the generated tree
			// are template offsets.
			var embedded = SyntaxFactory.ParseTree(SourceText.From(text), path).Root.DescendantNodes().OfType<BaseEmbeddedCodeSyntax>().Single();
			var root = embedded.GetEmbeddedCodeRootNode<SyntaxNode>();
			Assert.IsInstanceOf(rootType, root);
			Assert.AreEqual(embedded.CodeTokens[0].SpanStart, root.FullSpan.Start);
			Assert.AreEqual(text.Substring(root.FullSpan.Start, root.FullSpan.Length), root.ToFullString());
		}

		static (Document document, SyntaxTree tree) OpenView(string name, string text) {
			// The appended caret marker makes this view the host's file; the site strips the
			// marker, so the tree text is the view text.
			var host = TestSite.Open("views/home/" + name, text + "[||]");
			return (host.GetDocument(), new HtmlLanguageService().GetDocument(host.FilePath));
		}
		static T Find<T>(SyntaxTree tree, int embeddedIndex, Func<T, bool> predicate) where T : SyntaxNode {
			// ElementAt counts embedded code pieces in document order, and First throws if the
			// generated root has no matching node.
			var embedded = tree.Root.DescendantNodes().OfType<BaseEmbeddedCodeSyntax>().ElementAt(embeddedIndex);
			return embedded.GetEmbeddedCodeRootNode<SyntaxNode>().DescendantNodes().OfType<T>().First(predicate);
		}

		[TestCase("index.cshtml", "@{\n    const int Max = 5;\n    var title = ViewBag.Title;\n}")]
		[TestCase("about.vbhtml", "@Code\n    Const Max As Integer = 5\n    Dim title = ViewBag.Title\nEnd Code")]
		public void EmbeddedCodeBindsInsideExecute(string name, string text) {
			var (document, tree) = OpenView(name, text);
			// The view's code binds against the project compilation: ViewBag resolves to a member
			// of WebViewPage, and the constant folds to 5.
			var compilation = document.Project.GetCompilationAsync().Result;
			var embedded = tree.Root.DescendantNodes().OfType<BaseEmbeddedCodeSyntax>().Single();
			var model = compilation.GetSemanticModel(embedded);
			var viewBag = embedded.GetEmbeddedCodeRootNode<SyntaxNode>().DescendantNodes().First(n => n.ToString() == "ViewBag");
			var symbol = model.GetSymbolInfo(viewBag).Symbol;
			Assert.AreEqual("WebViewPage.ViewBag", symbol.ContainingType.Name + "." + symbol.Name);
			var five = embedded.GetEmbeddedCodeRootNode<SyntaxNode>().DescendantNodes().First(n => n.ToString() == "5");
			Assert.AreEqual(5, model.GetConstantValue(five).Value);
		}

		[TestCase("class V { public async System.Threading.Tasks.Task ExecuteAsync() { await System.Threading.Tasks.Task.Yield(); } }", true)]
		[TestCase("class V { public void Execute(int page) { } public void Render() { } }", false)]
		public void EmbeddedCodeBindsOnlyInAParameterlessExecuteOrExecuteAsync(string codeBehind, bool binds) {
			const string path = "/site/views/test.cshtml";
			var tree = SyntaxFactory.ParseTree(SourceText.From("@{ var n = 1; }"), path);
			// The code-behind tree carries the view's path in upper case, so matching the view to
			// its tree ignores case. Only the code-behind with a parameterless ExecuteAsync yields
			// a model; Execute(int) and Render give null.
			var compilation = CSharpCompilation.Create("V", new[] { CSharpSyntaxTree.ParseText(codeBehind, path: path.ToUpperInvariant()) }, new[] { MetadataReference.CreateFromFile(typeof(object).Assembly.Location) });
			var model = compilation.GetSemanticModel(tree.Root.DescendantNodes().OfType<RazorCodeSyntax>().Single());
			Assert.AreEqual(binds, model != null);
			if(binds)
				Assert.AreEqual("n", model.GetDeclaredSymbol(Find<CSharpNodes.VariableDeclaratorSyntax>(tree, 0, n => true)).Name);
		}

		[Test]
		public void CSharpRazorModelResolvesANameThroughTheCodeBehind() {
			var (document, tree) = OpenView("index.cshtml", "@{\n    var count = 3;\n}\n<p>@count</p>\n<p>@(count + 1)</p>");
			// The Razor model wraps the document's model and the view tree. The declaration lies
			// in piece 0, and the uses in @count and @(count + 1) are pieces 1 and 2, all
			// resolving to one symbol.
			var model = new CSharpRazorSemanticModel(document.GetSemanticModelAsync().Result, tree);
			var declared = model.GetDeclaredSymbol(Find<CSharpNodes.VariableDeclaratorSyntax>(tree, 0, n => true));
			Assert.AreEqual("count", declared.Name);
			Assert.AreEqual(declared, model.GetSymbolInfo(Find<CSharpNodes.IdentifierNameSyntax>(tree, 1, n => n.Identifier.Text == "count")).Symbol);
			Assert.AreEqual(declared, model.GetSymbolInfo(Find<CSharpNodes.IdentifierNameSyntax>(tree, 2, n => n.Identifier.Text == "count")).Symbol);
			Assert.AreEqual(SpecialType.System_Int32, model.GetTypeInfo(Find<CSharpNodes.BinaryExpressionSyntax>(tree, 2, n => true)).Type.SpecialType);
		}

		[Test]
		public void VisualBasicRazorModelResolvesANameThroughTheCodeBehind() {
			var (document, tree) = OpenView("about.vbhtml", "@Code\n    Dim title = \"About\"\nEnd Code\n<h1>@title</h1>");
			// As in C#, the declaration sits in the Code block (piece 0) and @title is piece 1;
			// its type comes out as String from the literal.
			var model = new VisualBasicRazorSemanticModel(document.GetSemanticModelAsync().Result, tree);
			var declared = model.GetDeclaredSymbol(Find<VisualBasicNodes.ModifiedIdentifierSyntax>(tree, 0, n => true));
			Assert.AreEqual("title", declared.Name);
			Assert.AreEqual(declared, model.GetSymbolInfo(Find<VisualBasicNodes.IdentifierNameSyntax>(tree, 1, n => n.Identifier.Text == "title")).Symbol);
			Assert.AreEqual(SpecialType.System_String, model.GetTypeInfo(Find<VisualBasicNodes.IdentifierNameSyntax>(tree, 1, n => n.Identifier.Text == "title")).Type.SpecialType);
		}
	}
}
