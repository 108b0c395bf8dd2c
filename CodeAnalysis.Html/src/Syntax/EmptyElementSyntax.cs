/*
 * Holds a self-closing element made of a less-than token, a name token, attributes and a
 * slash-greater-than token. Its tokens are enumerated in that source order, with each attribute
 * expanding into its own tokens.
 */
using System.Collections.Generic;

namespace DevExpress.CodeAnalysis.Html.Syntax {
	public sealed class EmptyElementSyntax : HtmlSyntaxNode {
		public IReadOnlyList<AttributeSyntax> Attributes { get; }
		public SyntaxToken LessThanToken { get; }
		public SyntaxToken NameToken { get; }
		public SyntaxToken SlashGreaterThanToken { get; }
		internal EmptyElementSyntax(SyntaxToken lessThanToken, SyntaxToken nameToken, IReadOnlyList<AttributeSyntax> attributes, SyntaxToken slashGreaterThanToken) {
			lessThanToken.Parent = this;
			LessThanToken = lessThanToken;
			nameToken.Parent = this;
			NameToken = nameToken;
			int count = attributes.Count;
			// Attributes are re-parented inside the caller's list, and that list is stored as
			// Attributes without being copied.
			for(int i = 0; i < count; i++) {
				attributes[i].Parent = this;
			}
			Attributes = attributes;
			slashGreaterThanToken.Parent = this;
			SlashGreaterThanToken = slashGreaterThanToken;
		}
		/// <summary>
		/// Children is the Attributes list itself. The delimiter and name tokens are reachable only
		/// through DescendantTokens and the token properties.
		/// </summary>
		public override IReadOnlyList<HtmlSyntaxNode> Children { get { return Attributes; } }
		public override IEnumerable<SyntaxToken> DescendantTokens() {
			yield return LessThanToken;
			yield return NameToken;
			for(int i = 0; i < Attributes.Count; i++) {
				foreach(var token in Attributes[i].DescendantTokens())
					yield return token;
			}
			yield return SlashGreaterThanToken;
		}
		public override SyntaxToken GetFirstToken() {
			return LessThanToken;
		}
		public override SyntaxToken GetLastToken() {
			return SlashGreaterThanToken;
		}
		public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
			return visitor.VisitEmptyElement(this);
		}
		public override SyntaxKind Kind => SyntaxKind.EmptyElement;
	}
}
