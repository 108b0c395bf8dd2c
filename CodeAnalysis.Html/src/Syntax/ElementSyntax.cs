/*
 * Holds an element with a start tag, a list of content nodes and an end tag. Children are built as
 * the start tag, then the content in order, then the end tag, so Children has content count plus
 * two entries. Token enumeration follows the same order, and the first and last tokens are
 * delegated to the two tags.
 */
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Collections;

namespace DevExpress.CodeAnalysis.Html.Syntax {
	public sealed class ElementSyntax : HtmlSyntaxNode {
		public override IReadOnlyList<HtmlSyntaxNode> Children { get; }
		internal ElementSyntax(StartTagSyntax startTag, IReadOnlyList<HtmlSyntaxNode> content, EndTagSyntax endTag) {
			startTag.Parent = this;
			StartTag = startTag;
			int count = content.Count;
			// Content nodes have their Parent set inside the caller's list, and that same list
			// object is kept as Content rather than being copied into a new array.
			for(int i = 0; i < count; i++)
				content[i].Parent = this;
			Content = content;
			endTag.Parent = this;
			EndTag = endTag;
			var builder = ImmutableArray.CreateBuilder<HtmlSyntaxNode>(count + 2);
			builder.Add(StartTag);
			builder.AddRange(Content);
			builder.Add(EndTag);
			Children = builder.ToImmutable();
		}
		public override IEnumerable<SyntaxToken> DescendantTokens() {
			foreach(var token in StartTag.DescendantTokens())
				yield return token;
			foreach(HtmlSyntaxNode child in Content) {
				foreach(var token in child.DescendantTokens())
					yield return token;
			}
			foreach(var token in EndTag.DescendantTokens())
				yield return token;
		}
		public override SyntaxToken GetFirstToken() {
			return StartTag.GetFirstToken();
		}
		public override SyntaxToken GetLastToken() {
			return EndTag.GetLastToken();
		}
		public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
			return visitor.VisitElement(this);
		}
		public StartTagSyntax StartTag { get; }
		public EndTagSyntax EndTag { get; }
		public IReadOnlyList<HtmlSyntaxNode> Content { get; }
		public override SyntaxKind Kind => SyntaxKind.Element;
	}
}
