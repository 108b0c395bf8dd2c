/*
 * Value type for a single token: its text, kind, start offset, leading and trailing trivia, and
 * owning node. Null text reads as empty and null trivia lists read as SyntaxFactory.EmptyTrivia,
 * so a default token has empty text and no trivia. Span covers only the text, while FullSpan runs
 * from the first leading trivia to the end of the last trailing trivia. Equality checks parent,
 * position, kind, text and both trivia lists, whereas IsEquivalentTo compares only text and kind.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html {
	public struct SyntaxToken : IEquatable<SyntaxToken> {
		private string text;
		private IReadOnlyList<SyntaxTrivia> leadingTrivia;
		private IReadOnlyList<SyntaxTrivia> trailingTrivia;
		public IReadOnlyList<SyntaxTrivia> LeadingTrivia => leadingTrivia ?? SyntaxFactory.EmptyTrivia;
		public IReadOnlyList<SyntaxTrivia> TrailingTrivia => trailingTrivia ?? SyntaxFactory.EmptyTrivia;
		/// <summary>
		/// Because this is a struct, setting Parent changes only the copy it is called on. Node
		/// constructors set it on the copy they then store.
		/// </summary>
		public HtmlSyntaxNode Parent { get; internal set; }
		public SyntaxKind Kind { get; }
		public string Text => text ?? string.Empty;
		public int SpanStart { get; }
		/// <summary>
		/// For example, text "div" at SpanStart 5 gives Span [5,8).
		/// </summary>
		public TextSpan Span => new TextSpan(SpanStart, Text.Length);
		public TextSpan FullSpan {
			get {
				// Example: SpanStart 10 with text "p", leading trivia at 8 of length 2 and
				// trailing trivia at 11 of length 1 gives FullSpan [8,12). With no trivia,
				// FullSpan equals Span.
				int fullTextStart = SpanStart;
				if(LeadingTrivia.Count > 0)
					fullTextStart = LeadingTrivia[0].SpanStart;
				int spanEnd = SpanStart + Text.Length;
				int triviaCount = TrailingTrivia.Count;
				if(triviaCount > 0)
					spanEnd = TrailingTrivia[triviaCount - 1].Span.End;
				return TextSpan.FromBounds(fullTextStart, spanEnd);
			}
		}
		/// <summary>
		/// A token with no parent has no syntax tree, so this returns null.
		/// </summary>
		public SyntaxTree SyntaxTree => Parent?.SyntaxTree;
		internal SyntaxToken(string text, SyntaxKind kind, int spanStart, IReadOnlyList<SyntaxTrivia> leadingTrivia, IReadOnlyList<SyntaxTrivia> trailingTrivia) : this() {
			this.text = text;
			Kind = kind;
			this.leadingTrivia = leadingTrivia;
			this.trailingTrivia = trailingTrivia;
			this.SpanStart = spanStart;
		}
		internal SyntaxToken(string text, SyntaxKind kind, int spanStart) : this(text, kind, spanStart, SyntaxFactory.EmptyTrivia, SyntaxFactory.EmptyTrivia) { }
		/// <summary>
		/// Trivia lists match only if they have the same length and are equal pair by pair in
		/// order. SyntaxTrivia.Equals also compares the start position.
		/// </summary>
		private bool TriviaIsEquals(IReadOnlyList<SyntaxTrivia> list1, IReadOnlyList<SyntaxTrivia> list2) {
			int count1 = list1.Count;
			if(count1 != list2.Count)
				return false;
			for(int i = 0; i < count1; i++) {
				if(!list1[i].Equals(list2[i]))
					return false;
			}
			return true;
		}
		private int GetTriviaHashCode(IReadOnlyList<SyntaxTrivia> list) {
			int count = list.Count;
			int hash = 0;
			for(int i = 0; i < count; i++) {
				hash += list[i].GetHashCode();
			}
			return hash;
		}
		public override string ToString() {
			return Text;
		}
		/// <summary>
		/// An end-of-file token with empty text does not count as missing. Any other token with
		/// empty text does.
		/// </summary>
		public bool IsMissing => Kind != SyntaxKind.EndOfFileToken && string.IsNullOrEmpty(Text);
		public bool IsEquivalentTo(SyntaxToken other) {
			return string.Equals(Text, other.Text, StringComparison.Ordinal) && Kind == other.Kind;
		}
		internal void ToFullStringInternal(StringBuilder builder) {
			IReadOnlyList<SyntaxTrivia> triviaList = LeadingTrivia;
			int length = triviaList.Count;
			for(int i = 0; i < length; i++) {
				builder.Append(triviaList[i].Text);
			}
			builder.Append(Text);
			triviaList = TrailingTrivia;
			length = triviaList.Count;
			for(int i = 0; i < length; i++) {
				builder.Append(triviaList[i].Text);
			}
		}
		public string ToFullString() {
			StringBuilder builder = new StringBuilder();
			ToFullStringInternal(builder);
			return builder.ToString();
		}
		public override bool Equals(object obj) {
			if(!(obj is SyntaxToken))
				return false;
			SyntaxToken other = (SyntaxToken)obj;
			return Equals(other);
		}
		public override int GetHashCode() {
			// The hash is built from the same fields that Equals uses, so equal tokens hash alike.
			// Summing the trivia hashes ignores their order, which only adds collisions.
			int parentHashCode = Text.GetHashCode() + SpanStart + (int)Kind;
			if(Parent != null)
				parentHashCode += Parent.GetHashCode();
			return GetTriviaHashCode(LeadingTrivia) + parentHashCode + GetTriviaHashCode(TrailingTrivia);
		}
		public bool Equals(SyntaxToken other) {
			return Parent == other.Parent && SpanStart == other.SpanStart && Kind == other.Kind && string.Equals(Text, other.Text, StringComparison.Ordinal) && TriviaIsEquals(LeadingTrivia, other.LeadingTrivia) && TriviaIsEquals(TrailingTrivia, other.TrailingTrivia);
		}
		public static bool operator ==(SyntaxToken left, SyntaxToken right) {
			return left.Equals(right);
		}
		public static bool operator !=(SyntaxToken left, SyntaxToken right) {
			return !left.Equals(right);
		}
	}
}
