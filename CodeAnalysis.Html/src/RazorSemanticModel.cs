/*
 * Answers semantic queries about C# code embedded in a Razor HTML tree by mapping each embedded
 * node to its counterpart in the generated code-behind tree, then asking the code-behind
 * SemanticModel. The mapping finds the code-behind statement that carries a matching line
 * directive, either by HTML line number or by counting directives, then moves by statement
 * position and finally by the node's rank among nodes of the same kind. Derived classes supply the
 * language-specific rules through the abstract members. RazorNodes, ExecuteMethod and HtmlTree are
 * set once in the constructor and read by every lookup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;
using DevExpress.CodeAnalysis.Html.Syntax;

namespace DevExpress.CodeAnalysis.Html {
	public abstract class RazorSemanticModel<TStatementSyntax> : ISemanticModel
		where TStatementSyntax : SyntaxNode {
		SemanticModel codeBehindSemanticModel;
		SyntaxNode codeBehindRoot;
		protected SyntaxTree HtmlTree { get; }
		protected SyntaxNode ExecuteMethod { get; }
		protected List<SyntaxNode> RazorNodes { get; }
		public RazorSemanticModel(SemanticModel codeBehindSemanticModel, SyntaxTree htmlTree) {
			this.HtmlTree = htmlTree;
			// Embedded code roots of every Razor code node, with null roots dropped and the rest
			// sorted by start position; the directive-counting and same-line logic rely on this
			// order.
			RazorNodes = HtmlTree.Root.DescendantNodesAndSelf().OfType<RazorCodeSyntax>().Select(n => n.GetEmbeddedCodeRootNode<SyntaxNode>()).Where(n => n != null).OrderBy(n => n.SpanStart).ToList();
			this.codeBehindSemanticModel = codeBehindSemanticModel;
			codeBehindRoot = codeBehindSemanticModel.SyntaxTree.GetRoot();
			ExecuteMethod = codeBehindRoot.FindExecuteMethod(codeBehindSemanticModel);
		}
		SyntaxNode GetCodeBehindNode(SyntaxNode node) {
			// Nodes already in the code-behind tree need no mapping.
			if(node.SyntaxTree == codeBehindSemanticModel.SyntaxTree)
				return node;
			return GetCodeBehindNodeCore(node);
		}
		SyntaxNode GetCodeBehindNodeCore(SyntaxNode node) {
			// The outermost statement the mapping starts from and the innermost statement holding
			// the node; without both the node cannot be mapped and null is returned.
			var topStatement = (TStatementSyntax)node.GetParentOrSelf(IsTopStatement);
			var statement = node.GetParentOrSelf(n => n is TStatementSyntax);
			if(topStatement == null || statement == null)
				return null;
			var topStatementParent = topStatement.Parent;
			// Position of the top statement among its siblings, including statements in Razor
			// nodes that sit between them, as the code-behind block lays them out.
			var index = CalculateIndex(topStatementParent.SpanStart, topStatement, GetStatements(topStatementParent));

			var codeBehindBlock = GetCodeBehindBlock(ExecuteMethod);
			var exact = UseExactLineNumbers(codeBehindBlock);
			TStatementSyntax statementInLine = null;

			// In exact mode the directive number is the 1-based HTML line, and earlier Razor nodes
			// starting on that same line come first in the code-behind, so their statements are
			// skipped.
			if(exact) {
				var linePosition = HtmlTree.GetLinePosition(topStatementParent.SpanStart);
				int line = linePosition.Line + 1;
				int statementsToSkip = CountPreviousRazorTopNodesInTheSameLine(topStatement, line);
				statementInLine = FindStatementInLine(line, codeBehindBlock, statementsToSkip);
			}
			else {
				// In counting mode the directives are numbered in sequence, so the matching number
				// is how many directives come before this statement.
				int line = CountPreviousExternalSourceDirectives(topStatementParent);
				statementInLine = FindStatementInLine(line, codeBehindBlock, 0);
			}
			if(statementInLine == null)
				return null;
			var stmtInLineSiblings = statementInLine.Parent.ChildNodes().OfType<TStatementSyntax>().ToList();
			statementInLine = ShiftToCorrectStatement(statementInLine, stmtInLineSiblings, index);
			if(statementInLine == null)
				return null;

			var current = statementInLine;
			// Walks down one statement level at a time in both trees, picking the child that holds
			// the node and the child at the same adjusted index in the code-behind.
			while(topStatement != statement) {
				var blockStatements = topStatement.ChildNodes().OfType<TStatementSyntax>().ToList();
				var topStatementStart = topStatement.SpanStart;
				topStatement = blockStatements.FirstOrDefault(n => node == n || node.IsParentedBy(n));
				if(topStatement == null)
					return null;
				index = CalculateIndex(topStatementStart, topStatement, blockStatements);
				current = current.ChildNodes().OfType<TStatementSyntax>().ToList()[index];
			}
			// The node is matched by its rank among non-generated nodes of the same kind; for
			// example, the second such node under the Razor statement maps to the second under the
			// code-behind statement.
			index = statement.GetAllChildNodes(n => n.RawKind == node.RawKind && !IsGeneratedNode(n)).ToList().IndexOf(node);
			return current.GetAllChildNodes(n => n.RawKind == node.RawKind && !IsGeneratedNode(n)).ToList()[index];
		}
		protected abstract bool IsTopStatement(SyntaxNode node);
		protected abstract bool IsGeneratedNode(SyntaxNode node);
		protected abstract SyntaxNode GetCodeBehindBlock(SyntaxNode executeMethod);
		protected abstract List<TStatementSyntax> GetStatements(SyntaxNode block);
		protected abstract int CountStatementsInEmbeddedRazorNodes(int spanStart, int spanEnd);
		protected abstract bool IsLineDirective(SyntaxNode triviaStructure, out int line);
		public ISymbol GetDeclaredSymbol(SyntaxNode declaration, CancellationToken cancellationToken = default(CancellationToken)) {
			var codeBehindNode = GetCodeBehindNode(declaration);
			if(codeBehindNode == null)
				return null;
			return codeBehindSemanticModel.GetDeclaredSymbol(codeBehindNode);
		}
		public SymbolInfo GetSymbolInfo(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken)) {
			var codeBehindNode = GetCodeBehindNode(node);
			if(codeBehindNode == null)
				return default(SymbolInfo);
			return codeBehindSemanticModel.GetSymbolInfo(codeBehindNode);
		}
		public TypeInfo GetTypeInfo(SyntaxNode node, CancellationToken cancellationToken = default(CancellationToken)) {
			var codeBehindNode = GetCodeBehindNode(node);
			if(codeBehindNode == null)
				return default(TypeInfo);
			return codeBehindSemanticModel.GetTypeInfo(codeBehindNode);
		}
		/// <summary>
		/// Adds to the list index the statements from Razor nodes in each gap before the statement;
		/// for example, index 2 with one embedded statement in one gap gives 3.
		/// </summary>
		int CalculateIndex(int parentStatementStart, TStatementSyntax statement, List<TStatementSyntax> statements) {
			var index = statements.IndexOf(statement);
			var count = CountStatementsInEmbeddedRazorNodes(parentStatementStart, statements[0].SpanStart);
			for(var i = 0; i < index; i++)
				count += CountStatementsInEmbeddedRazorNodes(statements[i].Span.End, statements[i + 1].SpanStart);
			return index + count;
		}
		/// <summary>
		/// Replays the Razor nodes in order with a stack of enclosing nodes. Entering a node counts
		/// one directive, and leaving a nested node counts another when the enclosing node has
		/// statements in the gap that follows, since the outer code resumes there.
		/// </summary>
		int CountPreviousExternalSourceDirectives(SyntaxNode topStatement) {
			int count = 0;
			int pos = -1;
			int currentPosition = -1;
			var parentNodes = new Stack<SyntaxNode>();
			foreach(var node in RazorNodes) {
				// Pops every node that has ended before this one starts, each counted as above.
				while(Move(node.SpanStart)) { }
				MoveNext(node);
				if(node == topStatement || topStatement.IsParentedBy(node))
					return count;
				pos = Math.Max(pos, node.Span.End);
			}
			while(Move(pos)) { }
			return count;
			void MoveNext(SyntaxNode node) {
				parentNodes.Push(node);
				count++;
				currentPosition = node.SpanStart;
			}
			bool Move(int nextPosition) {
				if(parentNodes.Count == 0)
					return false;
				if(parentNodes.Peek().Span.End <= nextPosition) {
					currentPosition = parentNodes.Pop().Span.End;
					if(parentNodes.Count > 0 && parentNodes.Peek().GetAllChildNodes<TStatementSyntax>().Any(n => TextSpan.FromBounds(currentPosition, nextPosition).Contains(n.Span)))
						count++;
					return true;
				}
				return false;
			}
		}
		TStatementSyntax ShiftToCorrectStatement(TStatementSyntax statementInLine, List<TStatementSyntax> statementInLineSiblings, int index) {
			var idx = statementInLineSiblings.IndexOf(statementInLine);
			// Moves forward by the computed index among the statements that share a parent with
			// the directive-marked statement.
			return statementInLineSiblings[idx + index];
		}
		int CountPreviousRazorTopNodesInTheSameLine(SyntaxNode parentTopStatement, int line) {
			// The root-level Razor node holding the statement; it returns 0 when that node is
			// first or is not in RazorNodes.
			var parentTopLevelNode = parentTopStatement.GetParentOrSelf(n => n.Parent == null);
			var firstTopLevelIndex = RazorNodes.IndexOf(parentTopLevelNode);
			if(firstTopLevelIndex <= 0) return 0;
			int count = 0;
			// Counts only the unbroken run of nodes just before it that start on the same line.
			while(firstTopLevelIndex > 0) {
				var n = RazorNodes[--firstTopLevelIndex];
				var currentLine = HtmlTree.GetLinePosition(n.SpanStart).Line + 1;
				if(currentLine != line)
					break;
				count++;
			}
			return count;
		}
		TStatementSyntax FindStatementInLine(int line, SyntaxNode codeBehindBlock, int statementsToSkip) {
			// Returns the first statement whose leading trivia holds a line directive for the
			// given line, after skipping statementsToSkip such matches.
			return (TStatementSyntax)codeBehindBlock.GetAllChildNodes(n => {
				if(!n.HasLeadingTrivia || !(n is TStatementSyntax))
					return false;
				foreach(var trivia in n.GetLeadingTrivia().Where(t => t.HasStructure)) {
					var structure = trivia.GetStructure();
					int l;
					if(IsLineDirective(structure, out l) && line == l)
						return true;
				}
				return false;
			}).Skip(statementsToSkip).FirstOrDefault();
		}
		bool UseExactLineNumbers(SyntaxNode codeBehindBlock) {
			var processed = new List<SyntaxNode>();
			var lines = codeBehindBlock.GetAllChildNodes(n => {
				// A statement that shares its first token with one already taken has the same
				// leading trivia, so it is skipped to avoid counting one directive twice.
				if(!n.HasLeadingTrivia || !(n is TStatementSyntax) || processed.Any(p => p.GetFirstToken() == n.GetFirstToken()))
					return false;
				foreach(var trivia in n.GetLeadingTrivia().Where(t => t.HasStructure)) {
					var structure = trivia.GetStructure();
					int line;
					if(IsLineDirective(structure, out line)) {
						processed.Add(n);
						return true;
					}
				}
				return false;
			}).Select(n => {
				foreach(var trivia in n.GetLeadingTrivia().Where(t => t.HasStructure)) {
					var structure = trivia.GetStructure();
					int line;
					if(IsLineDirective(structure, out line)) {
						return line;
					}
				}
				return -1;
			}).ToArray();
			// Directive numbers of 1, 2, 3 and so on mean sequential numbering and give false; any
			// other value, as in 5, 7, means real HTML line numbers.
			for(int i = 0; i < lines.Length; i++) {
				if(lines[i] != i + 1)
					return true;
			}
			return false;
		}
	}
}
