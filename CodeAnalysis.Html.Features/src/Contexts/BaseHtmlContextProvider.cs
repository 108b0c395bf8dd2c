/*
 * Shared base for the HTML context providers: it resolves the parsed tree of the active document
 * through the imported language service and finds the node under the selection. It also fixes the
 * language and category that every derived provider reports.
 */
using DevExpress.CodeRush.Foundation.Contexts;
using DevExpress.CodeAnalysis.Workspaces;
using System.ComponentModel.Composition;

namespace DevExpress.CodeAnalysis.Html.Features.Contexts {
    abstract class BaseHtmlContextProvider : DefaultContextProvider {
        [Import]
        protected IHtmlLanguageService HtmlLanguageService { get; set; }

        protected HtmlSyntaxNode GetRoot(IProviderContext context) {
            // Yields null when the service was not imported or has no document for this path, so
            // every caller must handle a null root.
            return HtmlLanguageService?.GetDocument(context.ActiveDocument.FilePath)?.Root;
        }

        protected HtmlSyntaxNode GetActiveNode(IProviderContext context) {
            var root = GetRoot(context);

            return root?.FindNode(context.SelectionSpan, true);
        }

        public sealed override string Language {
            get { return "HTML"; }
        }

        public sealed override string Category {
            get { return "Editor\\Code\\HTML"; }
        }
    }
}
