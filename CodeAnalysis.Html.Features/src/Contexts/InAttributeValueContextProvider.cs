/*
 * Reports whether the selection lies inside an attribute value. It accepts either a string node
 * belonging to an attribute or a bare text node placed directly under one.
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
    sealed class InAttributeValueContextProvider : BaseHtmlContextProvider {
        public override Task<bool> IsSatisfiedAsync(IProviderContext context, ParameterCollection parameters) {
            HtmlSyntaxNode active = GetActiveNode(context);
            // The string node may be the active node itself or its parent, so a caret resolved to
            // a child of the string is still recognised.
            StringSyntax stringValue = active as StringSyntax ?? active?.Parent as StringSyntax;

            if (stringValue == null) {
                TextSyntax textValue = active as TextSyntax;
                if (textValue?.Parent == null || textValue.Parent.Kind != SyntaxKind.Attribute)
                    return Task.FromResult(false);

                // An empty text node is rejected, so a zero-length value never satisfies the
                // context even when the caret sits on it.
                if (textValue.Span.Length < 1)
                    return Task.FromResult(false);

                return Task.FromResult(textValue.Span.Contains(context.SelectionSpan));
            }
            
            // Only the inner Value span is tested, so the selection must fall within it rather
            // than anywhere in the string node.
            return Task.FromResult(
                stringValue.Parent != null &&
                stringValue.Parent.Kind == SyntaxKind.Attribute &&
                stringValue.Value.Span.Contains(context.SelectionSpan)
                );
        }

        public override string Name { get { return "InHtmlAttributeValue"; } }

        public override string Description { get { return "Satisfied if caret is located inside attribute value."; } }
    }
}
