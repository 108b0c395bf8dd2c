/*
 * Offers a navigation target that opens the view file resolved for the selection. Both members
 * repeat the same lookup: they load the semantic model of the active analysis document and pass it
 * to GoToViewHelper, together with the HTML root and the selection span. A null or empty path is
 * treated as no view.
 */
using DevExpress.CodeAnalysis.Navigation;
using DevExpress.CodeRush.Foundation.Navigation;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading.Tasks;

namespace DevExpress.CodeAnalysis.Html.Features.Navigation.GoToView {
    [Export(typeof(INavigationProvider))]
    sealed class ViewNavigationProvider : BaseHtmlNavigationProvider {
        public override async Task CollectNavigationLocationsAsync(HtmlNavigationProviderContext context, INavigationLocationsCollector collector) {
            var codeAnalysisDocument = context.CodeAnalysisDocument;
            if (codeAnalysisDocument == null)
                return;

            // ConfigureAwait(false) lets the continuation run off the caller's context.
            var semanticModel = await codeAnalysisDocument.GetSemanticModelAsync(context.CancellationToken).ConfigureAwait(false);
            var selectionSpan = context.SelectionSpan;

            // A missing HTML document passes a null root to the helper rather than stopping here.
            string path = GoToViewHelper.GetViewFilePath(context.HtmlDocument?.Root, semanticModel, selectionSpan);
            if (string.IsNullOrEmpty(path))
                return;

            // Exactly one location is added, labeled with the bare file name and carrying a
            // default span.
            collector.Add(new HtmlNavigationLocation(path, Path.GetFileName(path), default(Microsoft.CodeAnalysis.Text.TextSpan), 1, 1));
        }

        /// <summary>
        /// Availability mirrors CollectNavigationLocationsAsync, so the target is offered only when
        /// collecting would add a location.
        /// </summary>
        public override async Task<bool> IsAvailableAsync(HtmlNavigationProviderContext context) {
            var codeAnalysisDocument = context.CodeAnalysisDocument;
            if (codeAnalysisDocument == null)
                return false;

            var semanticModel = await codeAnalysisDocument.GetSemanticModelAsync(context.CancellationToken).ConfigureAwait(false);
            var selectionSpan = context.SelectionSpan;

            string path = GoToViewHelper.GetViewFilePath(context.HtmlDocument?.Root, semanticModel, selectionSpan);
            if (string.IsNullOrEmpty(path))
                return false;

            return true;
        }

        public override string Description { get { return "Navigates to MVC view"; } }
        public override string DisplayText { get { return "View"; } }
        public override string Name { get { return "Go to view"; } }
    }
}
