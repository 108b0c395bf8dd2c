/*
 * Holds an attribute made of a name token, an equals token and a value node. The constructor makes
 * itself the parent of all three. Tokens are enumerated as name, then equals, then the value's own
 * tokens.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DevExpress.CodeAnalysis.Html.Syntax {
	public sealed class AttributeSyntax : HtmlSyntaxNode {
		public SyntaxToken NameToken { get; }
		public SyntaxToken EqualsToken { get; }
		public HtmlSyntaxNode Value { get; }
		public override IReadOnlyList<HtmlSyntaxNode> Children { get; }
		internal AttributeSyntax(SyntaxToken nameToken, SyntaxToken equalsToken, HtmlSyntaxNode value) {
			nameToken.Parent = this;
			NameToken = nameToken;
			equalsToken.Parent = this;
			EqualsToken = equalsToken;
			value.Parent = this;
			Value = value;
			// The value is the only child node. The name and equals tokens are reachable through
			// DescendantTokens and the token properties, not through Children.
			Children = ImmutableArray.Create(value);
		}
		public override SyntaxKind Kind => SyntaxKind.Attribute;
		public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
			return visitor.VisitAttribute(this);
		}
		public override IEnumerable<SyntaxToken> DescendantTokens() {
			yield return NameToken;
			yield return EqualsToken;
			foreach(var token in Value.DescendantTokens())
				yield return token;
		}
		public override SyntaxToken GetFirstToken() {
			return NameToken;
		}
		public override SyntaxToken GetLastToken() {
			return Value.GetLastToken();
		}
	}
}
