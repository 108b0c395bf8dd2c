/*
 * Adds a transition token in front of the embedded code tokens. The token is parented to this node
 * and, through the sealed override, is the first token of every subclass.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DevExpress.CodeAnalysis.Html.Syntax {
	public abstract class BaseRazorEmbeddedCodeSyntax : BaseEmbeddedCodeSyntax {
		public SyntaxToken TransitionToken { get; }
		internal BaseRazorEmbeddedCodeSyntax(SyntaxToken transitionToken, IReadOnlyList<SyntaxToken> codeTokens) : base(codeTokens) {
			transitionToken.Parent = this;
			TransitionToken = transitionToken;
		}
		public sealed override SyntaxToken GetFirstToken() {
			return TransitionToken;
		}
	}
}
