/*
 * Reports whether the selection lies inside a Razor code block, testing a span trimmed from the
 * block's own extent.
 */
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeAnalysis.Workspaces;
using DevExpress.CodeRush.Foundation.Contexts;
using DevExpress.CodeRush.Foundation.Parameters;
using Microsoft.CodeAnalysis.Text;
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace DevExpress.CodeAnalysis.Html.Features.Contexts {
    [ExportContextProvider]
    sealed class InRazorBlockContextProvider : BaseHtmlContextProvider {
        public override Task<bool> IsSatisfiedAsync(IProviderContext context, ParameterCollection parameters) {
            var active = GetActiveNode(context);
            // Only a Razor code node found directly under the selection qualifies; ancestors are
            // not searched.
            if (active == null || active.Kind != SyntaxKind.RazorCode)
                return Task.FromResult(false);

            var fullSpan = active.Span;
            // For a block at 10 with length 8, the inner span is 12..17. A block shorter than 3
            // gets length 0, so only an empty caret at its start plus 2 matches.
            var innerSpan = new TextSpan(fullSpan.Start + 2, Math.Max(0, fullSpan.Length - 3));

            return Task.FromResult(innerSpan.Contains(context.SelectionSpan));
        }

        public override string Name { get { return "InRazor"; } }

        public override string Description { get { return "Satisfied when the editor caret is inside a Razor code embedding block."; } }
    }
}
