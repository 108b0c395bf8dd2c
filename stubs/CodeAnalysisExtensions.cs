// Stand-in for the analysis framework's semantic model interface and Roslyn helpers (not served by any
// registry): only the members that the project's files call, computed from the Roslyn tree and symbols.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;

namespace DevExpress.CodeAnalysis {
	public interface ISemanticModel {
		ISymbol GetDeclaredSymbol(SyntaxNode declaration, CancellationToken cancellationToken = default(CancellationToken));
		SymbolInfo GetSymbolInfo(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken));
		TypeInfo GetTypeInfo(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken));
	}
	public static class SyntaxNodeExtensions {
		public static T GetParent<T>(this SyntaxNode node) where T : SyntaxNode {
			return node?.Parent?.GetParentOrSelf<T>();
		}
		public static T GetParentOrSelf<T>(this SyntaxNode node) where T : SyntaxNode {
			return node?.AncestorsAndSelf().OfType<T>().FirstOrDefault();
		}
		public static SyntaxNode GetParentOrSelf(this SyntaxNode node, Func<SyntaxNode, bool> predicate) {
			return node?.AncestorsAndSelf().FirstOrDefault(predicate);
		}
		public static bool IsParentedBy(this SyntaxNode node, SyntaxNode parent) {
			return node != null && parent != null && node.Ancestors().Contains(parent);
		}
		/// <summary>
		/// The node itself and all its descendants, in document order.
		/// </summary>
		public static IEnumerable<SyntaxNode> GetAllChildNodes(this SyntaxNode node, Func<SyntaxNode, bool> predicate) {
			return node.DescendantNodesAndSelf().Where(predicate);
		}
		public static IEnumerable<T> GetAllChildNodes<T>(this SyntaxNode node) where T : SyntaxNode {
			return node.DescendantNodesAndSelf().OfType<T>();
		}
	}
	public static class SymbolExtensions {
		/// <summary>
		/// Containing namespaces and types and the name, dot-joined, without parameters.
		/// </summary>
		public static string GetFullName(this ISymbol symbol) {
			if(symbol == null)
				return null;
			var names = new Stack<string>();
			for(ISymbol current = symbol; current != null && !(current is INamespaceSymbol ns && ns.IsGlobalNamespace); current = current.ContainingSymbol)
				names.Push(current.Name);
			return string.Join(".", names);
		}
		public static bool DescendsFrom(this ITypeSymbol type, ITypeSymbol baseType) {
			for(ITypeSymbol current = type; current != null; current = current.BaseType)
				if(SymbolEqualityComparer.Default.Equals(current, baseType))
					return true;
			return false;
		}
	}
}
namespace DevExpress.CodeAnalysis.CSharp {
	using Microsoft.CodeAnalysis.CSharp.Syntax;
	using Microsoft.CodeAnalysis.Operations;
	public static class CSharpSemanticModelExtensions {
		public static IParameterSymbol GetParameterForArgument(this SemanticModel semanticModel, ArgumentSyntax argument) {
			return (semanticModel.GetOperation(argument) as IArgumentOperation)?.Parameter;
		}
	}
}
namespace DevExpress.CodeAnalysis.VisualBasic {
	using Microsoft.CodeAnalysis.VisualBasic.Syntax;
	using Microsoft.CodeAnalysis.Operations;
	public static class VisualBasicArgumentExtensions {
		public static IParameterSymbol GetParameterForArgument(this ArgumentSyntax argument, SemanticModel semanticModel) {
			return (semanticModel.GetOperation(argument) as IArgumentOperation)?.Parameter;
		}
	}
}
