/*
 * Concrete comment node that exposes the base start and end tokens under names for the comment
 * delimiters. Storage, parenting and token order come from the base comment class, and visitors
 * are dispatched to VisitComment.
 */
using System.Collections.Generic;
using System.Collections.Immutable;

namespace DevExpress.CodeAnalysis.Html.Syntax {
	public sealed class CommentSyntax : BaseCommentSyntax {
		public SyntaxToken LessThanExclamationMinusMinusToken => StartToken;
		public SyntaxToken MinusMinusGreaterThanToken => EndToken;
		internal CommentSyntax(SyntaxToken lessThanExclamationMinusMinusToken, IReadOnlyList<SyntaxToken> textTokens, SyntaxToken minusMinusGreaterThanToken) : base(lessThanExclamationMinusMinusToken, textTokens, minusMinusGreaterThanToken) { }
		public override SyntaxKind Kind => SyntaxKind.Comment;
		public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
			return visitor.VisitComment(this);
		}
	}
}
