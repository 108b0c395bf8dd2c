/*
 * Reports whether the selection lies inside the name of an HTML attribute. It climbs from the node
 * under the selection to the nearest enclosing attribute and tests that attribute's name token.
 */
using DevExpress.CodeAnalysis.Html.Syntax;
using DevExpress.CodeRush.Foundation.Contexts;
using DevExpress.CodeRush.Foundation.Parameters;
using DevExpress.CodeAnalysis.Workspaces;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html.Features.Contexts {
    [ExportContextProvider]
    sealed class InAttributeNameContextProvider : BaseHtmlContextProvider {
        public override Task<bool> IsSatisfiedAsync(IProviderContext context, ParameterCollection parameters) {
            var active = GetActiveNode(context);
            if (active == null)
                return Task.FromResult(false);

            var selection = context.SelectionSpan;
            // Only the nearest attribute ancestor decides; outer attributes are never examined.
            // Contains requires the whole selection inside the token, so for a name token spanning
            // 5..10 an empty caret at 10 still counts, but a selection of 8..12 does not.
            for (var node = active; node != null; node = node.Parent) {
                var attr = node as AttributeSyntax;
                if (attr != null)
                    return Task.FromResult(attr.NameToken.Span.Contains(selection));
            }

            return Task.FromResult(false);
        }

        public override string Name { get { return "InHtmlAttributeName"; } }

        public override string Description { get { return "Satisfied if caret is located inside attribute name."; } }
    }
}
