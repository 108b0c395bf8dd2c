/*
 * Reports whether the selection lies inside the body of an HTML comment, excluding the opening and
 * closing delimiter tokens.
 */
using DevExpress.CodeRush.Foundation.Contexts;
using DevExpress.CodeRush.Foundation.Parameters;
using DevExpress.CodeAnalysis.Workspaces;
using Microsoft.CodeAnalysis.Text;
using System.ComponentModel.Composition;
using System.Threading.Tasks;

namespace DevExpress.CodeAnalysis.Html.Features.Contexts {
    [ExportContextProvider]
    sealed class InCommentContextProvider : BaseHtmlContextProvider {
        public override Task<bool> IsSatisfiedAsync(IProviderContext context, ParameterCollection parameters) {
            var active = GetActiveNode(context);
            if (active == null)
                return Task.FromResult(false);

            // Only a comment that is itself the node under the selection qualifies, and ancestors
            // are not searched. This check also guarantees that the cast below succeeds.
            if (active.Kind != SyntaxKind.Comment)
                return Task.FromResult(false);

            var commentNode = (Syntax.CommentSyntax)active;
            var start = commentNode.LessThanExclamationMinusMinusToken.Span.End;
            var end = commentNode.MinusMinusGreaterThanToken.Span.Start;
            // For a comment whose opening token ends at 14 and whose closing token starts at 20,
            // the body is 14..20, and an empty caret at either edge is contained.
            var commentSpan = TextSpan.FromBounds(start, end);

            return Task.FromResult(commentSpan.Contains(context.SelectionSpan));

        }

        public override string Name { get { return "InHtmlComment"; } }

        public override string Description { get { return "Satisfied when the editor caret is a comment."; } }
    }
}
