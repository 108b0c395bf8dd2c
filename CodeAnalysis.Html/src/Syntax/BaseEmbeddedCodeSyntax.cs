/*
 * Base for nodes holding a run of embedded code tokens. It stores copies of the tokens, each with
 * Parent set to this node, in an immutable array that is separate from the caller's list.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DevExpress.CodeAnalysis.Html.Syntax {
	public abstract class BaseEmbeddedCodeSyntax : HtmlSyntaxNode {
		public IReadOnlyList<SyntaxToken> CodeTokens { get; }
		internal BaseEmbeddedCodeSyntax(IReadOnlyList<SyntaxToken> codeTokens) {
			int count = codeTokens.Count;
			var builder = ImmutableArray.CreateBuilder<SyntaxToken>(count);
			for(int i = 0; i < count; i++) {
				var token = codeTokens[i];
				token.Parent = this;
				builder.Add(token);
			}
			CodeTokens = builder.ToImmutable();
		}
	}
}
