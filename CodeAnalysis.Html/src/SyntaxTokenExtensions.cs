/*
 * Navigation and line-layout helpers for tokens. Neighbour searches walk up the Parent chain and
 * list DescendantTokens again at each level, so their cost grows with the size of the subtree they
 * reach. The line checks combine trivia kinds with line positions from the token's syntax tree.
 */
using System.Collections.Generic;
using System.Linq;

namespace DevExpress.CodeAnalysis.Html {
	public static class SyntaxTokenExtensions {
		public static HtmlSyntaxNode FindCommonParent(this SyntaxToken token, SyntaxToken otherToken) {
			if(token.Parent == null || otherToken.Parent == null)
				return null;
			// The result is the first node, in the order AncestorsAndSelf yields for the second
			// token, that is also an ancestor of the first. If either token has no parent, the
			// result is null.
			HashSet<HtmlSyntaxNode> nodes = new HashSet<HtmlSyntaxNode>(token.Parent.AncestorsAndSelf());
			foreach(HtmlSyntaxNode node in otherToken.Parent.AncestorsAndSelf()) {
				if(nodes.Contains(node))
					return node;
			}
			return null;
		}
		public static int IndexOf(this IReadOnlyList<SyntaxToken> nodeList, SyntaxToken token) {
			if(nodeList == null)
				return -1;
			for(int i = 0; i < nodeList.Count; i++) {
				if(nodeList[i].Equals(token))
					return i;
			}
			return -1;
		}
		public static SyntaxToken GetNextToken(this SyntaxToken token) {
			if(token.Parent == null)
				return default(SyntaxToken);
			// IndexOf uses SyntaxToken equality, which includes Parent, so the token must be
			// listed under its own parent. When it is last at one level, the search moves up,
			// where the next token can belong to a sibling. The default token means there is none.
			for(HtmlSyntaxNode parent = token.Parent; parent != null; parent = parent.Parent) {
				List<SyntaxToken> tokens = parent.DescendantTokens().ToList();
				int index = tokens.IndexOf(token);
				if(index < 0)
					return default(SyntaxToken);
				index++;
				if(index < tokens.Count)
					return tokens[index];
			}
			return default(SyntaxToken);
		}
		public static SyntaxToken GetPreviousToken(this SyntaxToken token) {
			if(token.Parent == null)
				return default(SyntaxToken);
			// This mirrors GetNextToken: a token that comes first at one level sends the search
			// one level higher.
			for(HtmlSyntaxNode parent = token.Parent; parent != null; parent = parent.Parent) {
				List<SyntaxToken> tokens = parent.DescendantTokens().ToList();
				int index = tokens.IndexOf(token);
				if(index < 0)
					return default(SyntaxToken);
				if(index > 0)
					return tokens[index - 1];
			}
			return default(SyntaxToken);
		}
		public static bool IsFirstInLine(this SyntaxToken token, bool ignoreNonWhitespaceTrivia = false) {
			var fullLineSpan = token.SyntaxTree.GetLineSpan(token.FullSpan);
			// True when the full span starts at column 0, or when the token text starts on a later
			// line than its leading trivia. Unless ignoreNonWhitespaceTrivia is set, the nearest
			// leading trivia that is not whitespace then decides, and only a newline gives true.
			var result = fullLineSpan.StartLinePosition.Character == 0 || token.SyntaxTree.GetLineSpan(token.Span).StartLinePosition.Line != fullLineSpan.StartLinePosition.Line;
			if(result && !ignoreNonWhitespaceTrivia) {
				foreach(var trivia in token.LeadingTrivia.Reverse()) {
					if(!trivia.IsKind(SyntaxKind.WhitespaceTrivia))
						return trivia.ContainsEndLine();
				}
			}
			return result;
		}
		public static bool IsLastInLine(this SyntaxToken token, bool ignoreNonWhitespaceTrivia = false, bool checkEndOfFile = false) {
			// Trailing trivia are scanned in order, and a newline ends the line. Any trivia other
			// than whitespace stops the scan with false unless it is ignored. After the trivia, a
			// next token of newline-only text counts, as does end of file when checkEndOfFile is
			// set.
			if(token.IsNewLineText())
				return true;
			foreach(var trivia in token.TrailingTrivia) {
				if(trivia.IsKind(SyntaxKind.NewLineTrivia))
					return true;
				if(!trivia.IsKind(SyntaxKind.WhitespaceTrivia) && !ignoreNonWhitespaceTrivia)
					return false;
				if(trivia.ContainsEndLine())
					return true;
			}
			if(token.GetNextToken().IsNewLineText())
				return true;
			if(checkEndOfFile && token.GetNextToken().IsKind(SyntaxKind.EndOfFileToken))
				return true;
			return false;
		}
		public static bool IsKind(this SyntaxToken token, SyntaxKind kind) {
			return token.Kind == kind;
		}
		public static bool IsMultiline(this SyntaxToken token) {
			var lineSpan = token.SyntaxTree.GetLineSpan(token.Span);
			return lineSpan.StartLinePosition.Line != lineSpan.EndLinePosition.Line;
		}
		public static bool IsNewLineText(this SyntaxToken token) {
			// A text token with empty text also passes, since All is true for an empty sequence.
			return token.IsKind(SyntaxKind.TextToken) && token.Text.All(ch => ch == '\r' || ch == '\n');
		}
	}
}
