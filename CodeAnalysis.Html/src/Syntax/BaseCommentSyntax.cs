/*
 * Base for comment nodes built from a start token, any number of text tokens and an end token. The
 * sealed overrides fix the token order and the first and last token for every subclass, so
 * subclasses only add naming and visitor dispatch.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DevExpress.CodeAnalysis.Html.Syntax {
	public abstract class BaseCommentSyntax : HtmlSyntaxNode {
		public SyntaxToken StartToken { get; }
		public SyntaxToken EndToken { get; }
		public IReadOnlyList<SyntaxToken> TextTokens { get; }
		internal BaseCommentSyntax(SyntaxToken startToken, IReadOnlyList<SyntaxToken> textTokens, SyntaxToken endToken) {
			startToken.Parent = this;
			StartToken = startToken;
			// SyntaxToken is a struct, so each token is copied, its Parent is set on that copy,
			// and the copy is what gets stored. The tokens in the caller's list keep whatever
			// Parent they already had.
			int count = textTokens.Count;
			var builder = ImmutableArray.CreateBuilder<SyntaxToken>(count);
			for(int i = 0; i < count; i++) {
				var token = textTokens[i];
				token.Parent = this;
				builder.Add(token);
			}
			TextTokens = builder.ToImmutable();
			endToken.Parent = this;
			EndToken = endToken;
		}
		public sealed override IEnumerable<SyntaxToken> DescendantTokens() {
			yield return StartToken;
			IReadOnlyList<SyntaxToken> textTokens = TextTokens;
			for(int count = textTokens.Count, i = 0; i < count; i++) {
				yield return textTokens[i];
			}
			yield return EndToken;
		}
		public sealed override SyntaxToken GetFirstToken() {
			return StartToken;
		}
		public sealed override SyntaxToken GetLastToken() {
			return EndToken;
		}
	}
}
