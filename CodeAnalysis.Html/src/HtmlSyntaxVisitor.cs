/*
 * Base visitor for HTML syntax nodes. Visit hands the node to its Accept for double dispatch, and
 * each specific Visit method falls back to DefaultVisit. Subclasses override the node kinds they
 * handle, and DefaultVisit to change the fallback.
 */
using DevExpress.CodeAnalysis.Html.Syntax;

namespace DevExpress.CodeAnalysis.Html
{
	public abstract class HtmlSyntaxVisitor<TResult>
	{
		/// <summary>
		/// Returns null for reference results and zero or false for value types. Nothing here
		/// descends into Children, so a visitor that needs a full walk must visit the children
		/// itself.
		/// </summary>
		public virtual TResult DefaultVisit(HtmlSyntaxNode node)
		{
			return default(TResult);
		}

		/// <summary>
		/// A null node yields default(TResult) without calling Accept.
		/// </summary>
		public virtual TResult Visit(HtmlSyntaxNode node)
		{
			if (node != null)
			{
				return node.Accept(this);
			}
			return default(TResult);
		}

		public virtual TResult VisitAttribute(AttributeSyntax attribute) => DefaultVisit(attribute);
		public virtual TResult VisitComment(CommentSyntax comment) => DefaultVisit(comment);
		public virtual TResult VisitElement(ElementSyntax element) => DefaultVisit(element);
		public virtual TResult VisitEmptyElement(EmptyElementSyntax emptyElement) => DefaultVisit(emptyElement);
		public virtual TResult VisitEndTag(EndTagSyntax endTag) => DefaultVisit(endTag);
		public virtual TResult VisitHtmlDocument(HtmlDocumentSyntax htmlDocument) => DefaultVisit(htmlDocument);
		public virtual TResult VisitRazorCode(RazorCodeSyntax razorCode) => DefaultVisit(razorCode);
		public virtual TResult VisitRazorComment(RazorCommentSyntax razorComment) => DefaultVisit(razorComment);
		public virtual TResult VisitRazorDirective(RazorDirectiveSyntax razorDirective) => DefaultVisit(razorDirective);
		public virtual TResult VisitStartTag(StartTagSyntax startTag) => DefaultVisit(startTag);
		public virtual TResult VisitString(StringSyntax @string) => DefaultVisit(@string);
		public virtual TResult VisitText(TextSyntax text) => DefaultVisit(text);
	}
}
