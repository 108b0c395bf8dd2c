/*
 * Navigates straight to the view file for the active document's selection without going through a
 * navigation provider, and exposes this through an exported interface.
 */
using DevExpress.CodeAnalysis.Navigation;
using DevExpress.CodeAnalysis.Workspaces;
using System.ComponentModel.Composition;
using System.Threading;
using System.Threading.Tasks;

namespace DevExpress.CodeAnalysis.Html.Features.Navigation.GoToView {
    [Export(typeof(IViewNavigationService))]
    sealed class ViewNavigationService : IViewNavigationService {
        [Import]
        internal INavigationService NavigationService { get; set; }
        [Import]
        internal IActiveContextServices ActiveContextServices { get; set; }
        [Import]
        internal IHtmlLanguageService HtmlLanguageService { get; set; }
        /// <summary>
        /// Returns false without navigating when there is no active document, when the context
        /// service was not imported, or when no view path resolves. True means navigation was
        /// requested and awaited.
        /// </summary>
        public async Task<bool> TryNavigateToViewAsync(CancellationToken cancellationToken = default) {
            var document = ActiveContextServices?.GetActiveDocument();
            if (document == null)
                return false;

            var semanticModel = await document.GetSemanticModelAsync(cancellationToken).ConfigureAwait(false);
            var selectionSpan = ActiveContextServices.GetSelectionSpan();

            // The HTML tree is looked up by the document's file path; if none exists, a null root
            // is passed to the helper.
            string path = GoToViewHelper.GetViewFilePath(HtmlLanguageService.GetDocument(document.FilePath)?.Root, semanticModel, selectionSpan);
            if (string.IsNullOrEmpty(path))
                return false;

            // Navigation is awaited before success is reported, so a failure inside it surfaces to
            // the caller instead of returning true.
            await NavigationService.NavigateToSource(path, default, false).ConfigureAwait(false);
            return true;
        }
    }
    public interface IViewNavigationService {
        Task<bool> TryNavigateToViewAsync(CancellationToken cancellationToken = default);
    }
}
