/*
 * Wraps either a token or a node and forwards span, full span, kind and text to whichever one it
 * holds.
 */
namespace DevExpress.CodeAnalysis.Html {
	internal sealed class SyntaxNodeOrToken {
		public SyntaxToken Token { get; }
		public HtmlSyntaxNode Node { get; }
		public SyntaxNodeOrToken(SyntaxToken token) {
			Token = token;
		}
		public SyntaxNodeOrToken(HtmlSyntaxNode node) {
			Node = node;
		}
		/// <summary>
		/// The choice depends only on Node being null. An instance built from a null node therefore
		/// counts as a token and reads a default token.
		/// </summary>
		public bool IsToken { get { return Node == null; } }
		public bool IsNode { get { return Node != null; } }
		public Microsoft.CodeAnalysis.Text.TextSpan Span { get { return IsToken ? Token.Span : Node.Span; } }
		public Microsoft.CodeAnalysis.Text.TextSpan FullSpan { get { return IsToken ? Token.FullSpan : Node.FullSpan; } }
		public DevExpress.CodeAnalysis.Html.SyntaxKind Kind { get { return IsToken ? Token.Kind : Node.Kind; } }
		public override string ToString() {
			return Node?.ToString() ?? Token.ToString();
		}
	}
}
