/*
 * Reports whether the selection is in plain HTML rather than in embedded Razor content.
 */
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeRush.Foundation.Contexts;
using DevExpress.CodeRush.Foundation.Parameters;
using DevExpress.CodeAnalysis.Workspaces;
using Microsoft.CodeAnalysis.Text;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;

namespace DevExpress.CodeAnalysis.Html.Features.Contexts {
    [ExportContextProvider]
    sealed class InHtmlContextProvider : BaseHtmlContextProvider {
        public override Task<bool> IsSatisfiedAsync(IProviderContext context, ParameterCollection parameters) {
            var active = GetActiveNode(context);
            // Fails when no node is found, or when the active node or any descendant yielded for
            // the selection span is Razor code or a Razor directive. Every other found node
            // satisfies the context.
            if(active == null || active.DescendantNodesAndSelf(context.SelectionSpan).Any(n => n.Kind == SyntaxKind.RazorCode || n.Kind == SyntaxKind.RazorDirective))
                return Task.FromResult(false);

            return Task.FromResult(true);
        }

        public override string Name { get { return "InHtml"; } }

        public override string Description { get { return "Satisfied when the editor caret is inside a html code ."; } }
    }
}
