/*
 * Value type for a piece of trivia: its kind, start offset and text, with null text stored as
 * empty. Equals compares text, kind and start, so identical whitespace at two offsets is unequal,
 * while IsEquivalentTo ignores position.
 */
using System;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html {
	public struct SyntaxTrivia : IEquatable<SyntaxTrivia> {
		public SyntaxKind Kind { get; }
		/// <summary>
		/// For example, trivia at 4 with text "  " spans [4,6).
		/// </summary>
		public TextSpan Span => new TextSpan(SpanStart, Text.Length);
		public int SpanStart { get; }
		public string Text { get; }
		internal SyntaxTrivia(int spanStart, string text, SyntaxKind kind) {
			SpanStart = spanStart;
			Text = text ?? string.Empty;
			Kind = kind;
		}
		public bool IsEquivalentTo(SyntaxTrivia trivia) {
			return Kind == trivia.Kind && string.Equals(Text, trivia.Text, StringComparison.Ordinal);
		}
		public override bool Equals(object obj) {
			if(!(obj is SyntaxTrivia))
				return false;
			SyntaxTrivia other = (SyntaxTrivia)obj;
			return Equals(other);
		}
		public override int GetHashCode() {
			// The hash uses the same three fields that Equals compares, so equal trivia hash
			// alike.
			return Text.GetHashCode() + SpanStart + (int)Kind;
		}
		public bool Equals(SyntaxTrivia other) {
			return string.Equals(Text, other.Text, StringComparison.Ordinal) &&
				Kind == other.Kind &&
				SpanStart == other.SpanStart;
		}
		public override string ToString() {
			return Text;
		}
		public static bool operator ==(SyntaxTrivia left, SyntaxTrivia right) {
			return left.Equals(right);
		}
		public static bool operator !=(SyntaxTrivia left, SyntaxTrivia right) {
			return !left.Equals(right);
		}
	}
}
