/*
 * Bundles what an HTML navigation request needs: the HTML syntax tree, the matching Roslyn
 * document, the selection and a cancellation token. Solution and Project are read through the
 * document and are null when the document is null.
 */
using System.Threading;

using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html.Features.Navigation {
    internal sealed class HtmlNavigationProviderContext {
        internal HtmlNavigationProviderContext(
            SyntaxTree htmlDocument,
            Document codeAnalysisDocument,
            TextSpan selectionSpan,
            CancellationToken cancellationToken) {
            HtmlDocument = htmlDocument;
            CodeAnalysisDocument = codeAnalysisDocument;
            SelectionSpan = selectionSpan;
            CancellationToken = cancellationToken;
        }
        public CancellationToken CancellationToken { get; }
        public TextSpan SelectionSpan { get; }
        public SyntaxTree HtmlDocument { get; }
        public Document CodeAnalysisDocument { get; }

        public Solution Solution { get { return CodeAnalysisDocument?.Project?.Solution; } }
        public bool IsCancellationRequested { get { return CancellationToken.IsCancellationRequested; } }
        public Project Project { get { return CodeAnalysisDocument?.Project; } }
        /// <summary>
        /// The HTML tree's file path is preferred; the document's path is used when the tree is
        /// null or has an empty path.
        /// </summary>
        public string ActiveFilePath {
            get { return string.IsNullOrEmpty(HtmlDocument?.FilePath) ? CodeAnalysisDocument?.FilePath : HtmlDocument.FilePath; }
        }
    };
}
