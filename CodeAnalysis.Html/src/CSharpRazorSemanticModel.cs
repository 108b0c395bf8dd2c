/*
 * Supplies the C#-specific parts of a Razor semantic model over StatementSyntax. It counts
 * statements in method bodies that fall inside a span, recognizes statements at the top of a
 * method body, flags assignments to the identifier __o as generated, turns a method body into its
 * statement list, and reads line numbers from #line directives.
 */
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp.Syntax;
using Microsoft.CodeAnalysis.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.CodeAnalysis.Html
{
	public class CSharpRazorSemanticModel : RazorSemanticModel<StatementSyntax>
	{
		public CSharpRazorSemanticModel(SemanticModel codeBehindSemanticModel, SyntaxTree htmlTree) : base(codeBehindSemanticModel, htmlTree)
		{
		}

		/// <summary>
		/// Adds up statement counts for each RazorNodes entry whose span lies wholly inside
		/// [spanStart, spanEnd), casting each entry to a method declaration. A body holding a
		/// single nested block is counted by that block's statements, so { { a; b; } } gives 2, not
		/// 1. An empty span returns 0 without scanning.
		/// </summary>
		protected override int CountStatementsInEmbeddedRazorNodes(int spanStart, int spanEnd)
		{
			int count = 0;
			if (spanStart != spanEnd)
			{
				TextSpan embeddedHtmlSpan = TextSpan.FromBounds(spanStart, spanEnd);
				foreach (SyntaxNode methodNode in RazorNodes.Where(n => embeddedHtmlSpan.Contains(n.Span)))
				{
					BlockSyntax blockSyntax = ((MethodDeclarationSyntax)methodNode).Body;
					if (blockSyntax.Statements.Count == 1)
					{
						if (blockSyntax.Statements[0] is BlockSyntax nestedBlock)
							blockSyntax = nestedBlock;
					}
					count += blockSyntax.Statements.Count;
				}
			}
			return count;

		}

		/// <summary>
		/// True for a statement directly in a method body, or one level deeper inside a block that
		/// sits directly in the body; this extra level matches the nested-block unwrapping in the
		/// counting method above.
		/// </summary>
		protected override bool IsTopStatement(SyntaxNode node) =>
			node is StatementSyntax &&
			node.Parent is BlockSyntax &&
			(node.Parent.Parent is MethodDeclarationSyntax ||
				(node.Parent.Parent is BlockSyntax && node.Parent.Parent.Parent is MethodDeclarationSyntax));

		protected override bool IsGeneratedNode(SyntaxNode node)
		{
			// The identifier is compared with ordinal, case-sensitive comparison.
			if (node is IdentifierNameSyntax idName && string.Equals(idName.Identifier.Text, "__o", StringComparison.Ordinal))
				return true;
			// An assignment counts as generated when its target does, so __o = expr is flagged.
			if (node is AssignmentExpressionSyntax assignment)
				return IsGeneratedNode(assignment.Left);
			return false;
		}

		protected override SyntaxNode GetCodeBehindBlock(SyntaxNode executeMethod) => ((MethodDeclarationSyntax)executeMethod).Body;

		protected override List<StatementSyntax> GetStatements(SyntaxNode block) =>
			((BlockSyntax)block).Statements.ToList();

		/// <summary>
		/// The line number is set only for #line trivia; other trivia leave it at -1. When the line
		/// text does not parse, TryParse sets line to 0 and the method returns false.
		/// </summary>
		protected override bool IsLineDirective(SyntaxNode triviaStructure, out int line)
		{
			line = -1;
			if (triviaStructure is LineDirectiveTriviaSyntax lineDirective)
				return int.TryParse(lineDirective.Line.Text, out line);
			return false;
		}
	}
}
