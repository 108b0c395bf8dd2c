/*
 * Concrete syntax nodes for HTML and Razor markup, each holding its tokens and child nodes and
 * exposing them in source order. Every constructor points the Parent of each token and child node
 * it receives at the new node, so the tree can be walked upward as well as down. DescendantTokens
 * flattens a node into its tokens by recursing into children, while GetFirstToken and GetLastToken
 * give its bounds without walking everything. Accept hands the node to the matching Visit method
 * of an HtmlSyntaxVisitor, so callers branch on node type without casts.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.CodeAnalysis.Html.Syntax {
    using System.Linq;

    /// <summary>
    /// Closing tag such as &lt;/div&gt;, held as exactly three tokens: the less-than-slash, the
    /// name and the closing angle.
    /// </summary>
    public sealed class EndTagSyntax : HtmlSyntaxNode {
        /// <summary>
        /// Each token's Parent is pointed at this node before the token is stored, which is what
        /// lets a token lead back to its tag.
        /// </summary>
        public EndTagSyntax(SyntaxToken lessThanSlashToken, SyntaxToken nameToken, SyntaxToken greaterThanToken) {
            lessThanSlashToken.Parent = this;
            this.LessThanSlashToken = lessThanSlashToken;
            nameToken.Parent = this;
            this.NameToken = nameToken;
            greaterThanToken.Parent = this;
            this.GreaterThanToken = greaterThanToken;
        }

        /// <summary>
        /// Yields the three tokens in the order they appear in the text.
        /// </summary>
        public override IEnumerable<SyntaxToken> DescendantTokens() {
            yield return this.LessThanSlashToken;
            yield return this.NameToken;
            yield return this.GreaterThanToken;
        }

        public override SyntaxToken GetFirstToken() {
            return this.LessThanSlashToken;
        }

        public override SyntaxToken GetLastToken() {
            return this.GreaterThanToken;
        }

        /// <summary>
        /// Double dispatch: the visitor's VisitEndTag runs, and its result passes straight back to
        /// the caller.
        /// </summary>
        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitEndTag(this);
        }

        public SyntaxToken LessThanSlashToken { get; }

        public SyntaxToken NameToken { get; }

        public SyntaxToken GreaterThanToken { get; }

        public override SyntaxKind Kind => SyntaxKind.EndTag;
    }
    /// <summary>
    /// Root of a parsed file: the top-level nodes in order, followed by the end-of-file token.
    /// </summary>
    public sealed class HtmlDocumentSyntax : HtmlSyntaxNode {
        /// <summary>
        /// Internal, so documents are built only inside this assembly; every content node is
        /// parented to the document.
        /// </summary>
        internal HtmlDocumentSyntax(IReadOnlyList<HtmlSyntaxNode> content, SyntaxToken endOfFileToken) {
            for (int i = 0; i < content.Count; i++) {
                content[i].Parent = this;
            }
            this.Content = content;
            endOfFileToken.Parent = this;
            this.EndOfFileToken = endOfFileToken;
        }

        /// <summary>
        /// Flattens each content node's tokens in order and ends with the end-of-file token, so
        /// even a document with no content yields one token.
        /// </summary>
        public override IEnumerable<SyntaxToken> DescendantTokens() {
            IReadOnlyList<HtmlSyntaxNode> contentLocal = this.Content;
            int contentLocalCount = contentLocal.Count;
            for (int i = 0; i < contentLocalCount; i++) {
                foreach (SyntaxToken token in contentLocal[i].DescendantTokens()) {
                    yield return token;
                }
            }
            yield return this.EndOfFileToken;
        }

        /// <summary>
        /// With no content the end-of-file token is both first and last; for example, an empty file
        /// gives Content.Count 0, so this returns the same token as GetLastToken.
        /// </summary>
        public override SyntaxToken GetFirstToken() {
            if (Content.Count > 0) {
                return Content[0].GetFirstToken();
            }
            else {
                return this.EndOfFileToken;
            }
        }

        public override SyntaxToken GetLastToken() {
            return this.EndOfFileToken;
        }

        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitHtmlDocument(this);
        }

        public SyntaxToken EndOfFileToken { get; }

        /// <summary>
        /// Children and Content are the same list, so generic tree walks see exactly the top-level
        /// nodes.
        /// </summary>
        public override IReadOnlyList<HtmlSyntaxNode> Children => Content;

        public IReadOnlyList<HtmlSyntaxNode> Content { get; }

        public override SyntaxKind Kind => SyntaxKind.Document;

        /// <summary>
        /// Not set by the constructor, so it stays null until assigned within this assembly;
        /// SourceText below behaves the same way.
        /// </summary>
        internal SyntaxTree SyntaxTreeInternal { get; set; }

        internal Microsoft.CodeAnalysis.Text.SourceText SourceText { get; set; }
    }
    /// <summary>
    /// Razor code block whose code tokens may surround nested markup nodes held in Content.
    /// </summary>
    public sealed class RazorCodeSyntax : BaseRazorEmbeddedCodeSyntax {
        /// <summary>
        /// Only the nested content nodes are parented here; the transition and code tokens are
        /// passed to the base constructor.
        /// </summary>
        public RazorCodeSyntax(SyntaxToken transitionToken, IReadOnlyList<SyntaxToken> codeTokens, IReadOnlyList<HtmlSyntaxNode> content) : base(transitionToken, codeTokens) {
            int contentCount = content.Count;
            for (int i = 0; i < contentCount; i++) {
                content[i].Parent = this;
            }
            this.Content = content;
        }

        /// <summary>
        /// Linear scan that is true when any child span fully covers the given span; with no
        /// children it is always false.
        /// </summary>
        bool Contains(Microsoft.CodeAnalysis.Text.TextSpan span, Microsoft.CodeAnalysis.Text.TextSpan[] childrenSpans) {
            for (int i = 0; i < childrenSpans.Length; i++)
                if (childrenSpans[i].Contains(span))
                    return true;
            return false;
        }
        /// <summary>
        /// Merges code tokens and nested markup tokens into one sequence ordered by span, after the
        /// transition token, which is yielded first and kept out of the dictionary.
        /// </summary>
        public override IEnumerable<SyntaxToken> DescendantTokens() {
            yield return this.TransitionToken;
            var foundTokens = new SortedDictionary<Microsoft.CodeAnalysis.Text.TextSpan, SyntaxToken>();
            int codeCount = this.CodeTokens.Count;
            // Spans of the nested nodes, taken once so that each code token test is just a scan of
            // this array.
            var childSpans = this.Children.Select(c => c.Span).ToArray();
            for (int i = 0; i < codeCount; i++) {
                var token = this.CodeTokens[i];
                // A code token lying inside a nested node's span is dropped, since that node's own
                // tokens cover that text.
                if (!Contains(token.Span, childSpans))
                    foundTokens[token.Span] = token;
            }
            var content = this.Children;
            codeCount = content.Count;
            for (int i = 0; i < codeCount; i++) {
                // Child tokens are added after code tokens, so where both have the same span the
                // child token replaces the code token.
                foreach (var c in content[i].DescendantTokens()) {
                    foundTokens[c.Span] = c;
                }
            }
            // TextSpan compares by start, then by length, so values come out in text order.
            // Example: code tokens at [0,2) and [4,9) with a child node spanning [4,12) whose
            // tokens are [4,7) and [7,12): the [4,9) code token is dropped and the output is
            // [0,2), [4,7), [7,12).
            foreach (var token in foundTokens.Values)
                yield return token;
        }

        public IReadOnlyList<HtmlSyntaxNode> Content { get; }

        public override IReadOnlyList<HtmlSyntaxNode> Children => this.Content;

        /// <summary>
        /// Prefers the last code token whenever any exist, then the last content node's last token,
        /// and finally the transition token when both lists are empty.
        /// </summary>
        public override SyntaxToken GetLastToken() {
            int count = this.CodeTokens.Count;
            if (count > 0) {
                return this.CodeTokens[count - 1];
            }
            count = this.Content.Count;
            if (count > 0) {
                return this.Content[count - 1].GetLastToken();
            }
            else {
                return this.TransitionToken;
            }
        }

        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitRazorCode(this);
        }

        public override SyntaxKind Kind => SyntaxKind.RazorCode;
    }
    /// <summary>
    /// Razor comment whose opening and closing tokens are kept by the base class as its start and
    /// end tokens.
    /// </summary>
    public sealed class RazorCommentSyntax : BaseCommentSyntax {
        internal RazorCommentSyntax(SyntaxToken transitionStarToken, IReadOnlyList<SyntaxToken> textTokens, SyntaxToken starTransitionToken)
            : base(transitionStarToken, textTokens, starTransitionToken) {
        }

        /// <summary>
        /// Same token as StartToken under the name of its role in a Razor comment;
        /// StarTransitionToken mirrors EndToken the same way.
        /// </summary>
        public SyntaxToken TransitionStarToken => this.StartToken;

        public SyntaxToken StarTransitionToken => this.EndToken;

        public override SyntaxKind Kind => SyntaxKind.RazorComment;

        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitRazorComment(this);
        }
    }
    /// <summary>
    /// Razor directive: a transition token, a directive token and the code tokens that follow it.
    /// </summary>
    public sealed class RazorDirectiveSyntax : BaseRazorEmbeddedCodeSyntax {
        public RazorDirectiveSyntax(SyntaxToken transitionToken, SyntaxToken directiveToken, IReadOnlyList<SyntaxToken> codeTokens) : base(transitionToken, codeTokens) {
            // Only the directive token is parented here; the transition and code tokens go to the
            // base constructor.
            directiveToken.Parent = this;
            this.DirectiveToken = directiveToken;
        }

        /// <summary>
        /// Yields transition, directive, then code tokens in stored order; there are no nested
        /// nodes to merge, unlike RazorCodeSyntax.
        /// </summary>
        public override IEnumerable<SyntaxToken> DescendantTokens() {
            yield return this.TransitionToken;
            yield return this.DirectiveToken;
            int count = this.CodeTokens.Count;
            for (int i = 0; i < count; i++) {
                yield return this.CodeTokens[i];
            }
        }

        /// <summary>
        /// A directive with no code tokens ends at its directive token.
        /// </summary>
        public override SyntaxToken GetLastToken() {
            int count = this.CodeTokens.Count;
            if (count == 0) {
                return this.DirectiveToken;
            }
            else {
                return this.CodeTokens[count - 1];
            }
        }

        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitRazorDirective(this);
        }

        public SyntaxToken DirectiveToken { get; }

        public override SyntaxKind Kind => SyntaxKind.RazorDirective;
    }
    /// <summary>
    /// Opening tag such as &lt;div class="x"&gt;: less-than, name, attributes in order, closing
    /// angle.
    /// </summary>
    public sealed class StartTagSyntax : HtmlSyntaxNode {
        internal StartTagSyntax(SyntaxToken lessThanToken, SyntaxToken nameToken, IReadOnlyList<AttributeSyntax> attributes, SyntaxToken greaterThanToken) {
            lessThanToken.Parent = this;
            this.LessThanToken = lessThanToken;
            nameToken.Parent = this;
            this.NameToken = nameToken;
            for (int i = 0; i < attributes.Count; i++) {
                attributes[i].Parent = this;
            }
            this.Attributes = attributes;
            greaterThanToken.Parent = this;
            this.GreaterThanToken = greaterThanToken;
        }

        /// <summary>
        /// Only the attributes count as child nodes; the tag's own tokens are reached through
        /// DescendantTokens.
        /// </summary>
        public override IReadOnlyList<HtmlSyntaxNode> Children => this.Attributes;

        /// <summary>
        /// Attribute tokens sit between the name and the closing angle, matching their place in the
        /// text.
        /// </summary>
        public override IEnumerable<SyntaxToken> DescendantTokens() {
            yield return this.LessThanToken;
            yield return this.NameToken;
            IReadOnlyList<AttributeSyntax> attributesLocal = this.Attributes;
            int attributesLocalCount = attributesLocal.Count;
            for (int i = 0; i < attributesLocalCount; i++) {
                foreach (SyntaxToken token in attributesLocal[i].DescendantTokens()) {
                    yield return token;
                }
            }
            yield return this.GreaterThanToken;
        }

        public override SyntaxToken GetFirstToken() {
            return this.LessThanToken;
        }

        public override SyntaxToken GetLastToken() {
            return this.GreaterThanToken;
        }

        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitStartTag(this);
        }

        public IReadOnlyList<AttributeSyntax> Attributes { get; }

        public SyntaxToken LessThanToken { get; }

        public SyntaxToken GreaterThanToken { get; }

        public SyntaxToken NameToken { get; }

        public override SyntaxKind Kind => SyntaxKind.StartTag;
    }
    /// <summary>
    /// Quoted value: opening quote, one inner node, closing quote.
    /// </summary>
    public sealed class StringSyntax : HtmlSyntaxNode {
        internal StringSyntax(SyntaxToken startQuoteToken, HtmlSyntaxNode value, SyntaxToken endQuoteToken) {
            startQuoteToken.Parent = this;
            this.StartQuoteToken = startQuoteToken;
            value.Parent = this;
            this.Value = value;
            endQuoteToken.Parent = this;
            this.EndQuoteToken = endQuoteToken;
            // Built once here as a one-element array, so Children always holds exactly the Value
            // node.
            this.Children = System.Collections.Immutable.ImmutableArray.Create<HtmlSyntaxNode>(value);
        }

        public override SyntaxKind Kind => SyntaxKind.String;

        public HtmlSyntaxNode Value { get; }

        public override IReadOnlyList<HtmlSyntaxNode> Children { get; }

        public override IEnumerable<SyntaxToken> DescendantTokens() {
            yield return this.StartQuoteToken;
            foreach (SyntaxToken token in this.Value.DescendantTokens()) {
                yield return token;
            }
            yield return this.EndQuoteToken;
        }

        public SyntaxToken StartQuoteToken { get; }

        public SyntaxToken EndQuoteToken { get; }

        public override SyntaxToken GetFirstToken() {
            return this.StartQuoteToken;
        }

        public override SyntaxToken GetLastToken() {
            return this.EndQuoteToken;
        }

        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitString(this);
        }
    }
    /// <summary>
    /// Run of text made only of tokens, with no child nodes.
    /// </summary>
    public sealed class TextSyntax : HtmlSyntaxNode {
        internal TextSyntax(IReadOnlyList<SyntaxToken> textTokens) {
            int textTokensCount = textTokens.Count;
            // The input list is copied into an immutable array while each token is parented, so
            // later changes to the caller's list do not reach this node.
            System.Collections.Immutable.ImmutableArray<SyntaxToken>.Builder builder = System.Collections.Immutable.ImmutableArray.CreateBuilder<SyntaxToken>(textTokensCount);
            for (int i = 0; i < textTokensCount; i++) {
                var token = textTokens[i];
                token.Parent = this;
                builder.Add(token);
            }
            this.TextTokens = builder.ToImmutable();
        }

        public override SyntaxKind Kind => SyntaxKind.Text;

        public IReadOnlyList<SyntaxToken> TextTokens { get; }

        public override TResult Accept<TResult>(HtmlSyntaxVisitor<TResult> visitor) {
            return visitor.VisitText(this);
        }

        /// <summary>
        /// Returns the stored immutable array as is, so callers cannot change it through this
        /// sequence.
        /// </summary>
        public override IEnumerable<SyntaxToken> DescendantTokens() {
            return this.TextTokens;
        }

        /// <summary>
        /// Assumes at least one token: with an empty list the index is out of range and an
        /// exception is thrown; GetLastToken has the same precondition.
        /// </summary>
        public override SyntaxToken GetFirstToken() {
            return this.TextTokens[0];
        }

        public override SyntaxToken GetLastToken() {
            return this.TextTokens[this.TextTokens.Count - 1];
        }
    }
}
