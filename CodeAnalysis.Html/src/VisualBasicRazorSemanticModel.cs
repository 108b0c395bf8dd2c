/*
 * Visual Basic form of the Razor semantic model. Statements are counted from method blocks, a top
 * statement is one whose parent is a method block, and external source directives supply line
 * numbers. The execute method itself serves as the code-behind block.
 */
using System.Linq;
using System.Collections.Generic;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic.Syntax;
using Microsoft.CodeAnalysis;

namespace DevExpress.CodeAnalysis.Html {
	public class VisualBasicRazorSemanticModel : RazorSemanticModel<StatementSyntax> {
		public VisualBasicRazorSemanticModel(SemanticModel codeBehindSemanticModel, SyntaxTree htmlTree) : base(codeBehindSemanticModel, htmlTree) { }
		protected override int CountStatementsInEmbeddedRazorNodes(int spanStart, int spanEnd) {
			int count = 0;
			// An empty range gives 0. Otherwise each Razor node lying fully inside the range is
			// cast to MethodBlockSyntax by the foreach, and its statement count is added.
			if(spanStart != spanEnd) {
				TextSpan embeddedHtmlSpan = TextSpan.FromBounds(spanStart, spanEnd);
				foreach(MethodBlockSyntax block in from n in RazorNodes
												   where embeddedHtmlSpan.Contains(n.Span)
												   select n) {
					count += block.Statements.Count;
				}
			}
			return count;
		}
		protected override bool IsTopStatement(SyntaxNode node) {
			return node is StatementSyntax && node.Parent is MethodBlockSyntax;
		}
		protected override bool IsGeneratedNode(SyntaxNode node) {
			// The identifier __o counts as generated, and so does any assignment whose left side
			// is that identifier.
			if(node is IdentifierNameSyntax identifierName && identifierName.Identifier.Text == "__o")
				return true;
			if(node is AssignmentStatementSyntax assignment)
				return IsGeneratedNode(assignment.Left);
			return false;
		}
		protected override SyntaxNode GetCodeBehindBlock(SyntaxNode executeMethod) {
			return executeMethod;
		}
		protected override List<StatementSyntax> GetStatements(SyntaxNode block) {
			return ((MethodBlockSyntax)block).Statements.ToList();
		}
		protected override bool IsLineDirective(SyntaxNode triviaStructure, out int line) {
			line = -1;
			if(triviaStructure is ExternalSourceDirectiveTriviaSyntax directive) {
				// On a parse failure TryParse sets line to 0, replacing the -1 set above, and
				// returns false.
				return int.TryParse(directive.LineStart.Text, out line);
			}
			return false;
		}
	}
}
