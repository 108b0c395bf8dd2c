/*
 * Builds a semantic model for code embedded in an HTML tree by binding it speculatively as the
 * body of the tree's Execute or ExecuteAsync method. It finds the compilation tree whose file path
 * matches the embedded node's tree, locates that method in it, then asks Roslyn for a speculative
 * model anchored inside the method, branching on C# or Visual Basic. A missing embedded root,
 * matching tree, model or execute method yields null.
 */
using DevExpress.CodeAnalysis.Html.Syntax;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.VisualBasic;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using System;
using System.Linq;

namespace DevExpress.CodeAnalysis.Html {
	public static class CompilationExtensions {
		public static SemanticModel GetSemanticModel(this Compilation compilation, BaseEmbeddedCodeSyntax embeddedCodeNode, bool ignoreAccessibility = false) {
			// The null-conditional chain turns a null node, or a node without a tree, into null
			// here.
			SyntaxNode embeddedCodeRoot = embeddedCodeNode?.SyntaxTree?.GetEmbeddedCodeRootNode<SyntaxNode>(embeddedCodeNode);
			if(embeddedCodeRoot == null)
				return null;
			string path = embeddedCodeNode.SyntaxTree.FilePath;
			// Paths are compared with InvariantCultureIgnoreCase, so the first tree whose path
			// differs only in letter case is taken.
			Microsoft.CodeAnalysis.SyntaxTree syntaxTree = compilation.SyntaxTrees.FirstOrDefault(s => string.Equals(s.FilePath, path, StringComparison.InvariantCultureIgnoreCase));
			SyntaxNode rootNode = syntaxTree?.GetRoot();
			if(rootNode == null)
				return null;
			SemanticModel rootSemantic = compilation.GetSemanticModel(syntaxTree, ignoreAccessibility);
			if(rootSemantic == null)
				return null;
			SyntaxNode executeMethod = FindExecuteMethod(rootNode, rootSemantic);
			if(executeMethod == null)
				return null;
			switch(executeMethod.Language) {
				case LanguageNames.CSharp:
					return GetSemanticModelForCSharp(rootSemantic, executeMethod, embeddedCodeRoot);
				case LanguageNames.VisualBasic:
					return GetSemanticModelForVisualBasic(rootSemantic, executeMethod, embeddedCodeRoot);
			}
			return null;
		}
		/// <summary>
		/// Scans descendants in document order. GetDeclaredSymbol gives null for non-declarations,
		/// and the first method passing IsValidExecuteMethod wins.
		/// </summary>
		public static SyntaxNode FindExecuteMethod(this SyntaxNode root, SemanticModel semantic) {
			foreach(SyntaxNode item in root.DescendantNodes()) {
				if(semantic.GetDeclaredSymbol(item) is IMethodSymbol method && IsValidExecuteMethod(method))
					return item;
			}
			return null;
		}
		/// <summary>
		/// Accepts a parameterless void method named Execute, or a parameterless ExecuteAsync whose
		/// return type's full name is System.Threading.Tasks.Task. IsDefaultOrEmpty also treats a
		/// default parameter array as no parameters.
		/// </summary>
		static bool IsValidExecuteMethod(IMethodSymbol method) {
			if(method == null || !method.Parameters.IsDefaultOrEmpty)
				return false;
			if(method.ReturnsVoid && method.Name == "Execute")
				return true;
			if(method.ReturnType.GetFullName() == "System.Threading.Tasks.Task" && method.Name == "ExecuteAsync")
				return true;
			return false;
		}
		static SemanticModel GetSemanticModelForCSharp(SemanticModel rootSemantic, SyntaxNode executeMethod, SyntaxNode embeddedCodeRoot) {
			if(!(executeMethod is MethodDeclarationSyntax method) || !(embeddedCodeRoot is BaseMethodDeclarationSyntax embeddedMethod))
				return null;
			// The speculative model is anchored at the start of the execute method's body, so
			// names visible there resolve in the embedded method.
			if(rootSemantic.TryGetSpeculativeSemanticModelForMethodBody(method.Body.SpanStart, embeddedMethod, out var model))
				return model;
			return null;
		}
		static SemanticModel GetSemanticModelForVisualBasic(SemanticModel rootSemantic, SyntaxNode executeMethod, SyntaxNode embeddedCodeRoot) {
			if(!(executeMethod is MethodBlockBaseSyntax method) || !(embeddedCodeRoot is MethodBlockBaseSyntax embeddedMethod))
				return null;
			// A Visual Basic method block has no braces, so the anchor is the end of the Sub or
			// Function header statement.
			if(rootSemantic.TryGetSpeculativeSemanticModelForMethodBody(method.BlockStatement.Span.End, embeddedMethod, out var model))
				return model;
			return null;
		}
	}
}
