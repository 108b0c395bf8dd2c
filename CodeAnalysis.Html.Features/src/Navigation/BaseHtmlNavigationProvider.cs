/*
 * Adapts the host's general navigation-provider context into an HTML-specific context and hands it
 * to derived providers. The two public entry points, CollectNavigationLocations and IsAvailable,
 * each build a fresh HtmlNavigationProviderContext through GetHtmlContext and pass it to the
 * matching abstract async method. HtmlLanguageService is supplied by MEF import and must be set
 * before either entry point runs. The filtering, sorting and display members return fixed values:
 * no filters or sorting rules, an empty header, alphabetical sorting and pinnable results.
 */
using DevExpress.CodeAnalysis.Navigation;
using DevExpress.CodeAnalysis.Utils;
using DevExpress.CodeAnalysis.Workspaces;
using DevExpress.CodeRush.Core;
using DevExpress.CodeRush.Foundation.Navigation;
using DevExpress.CodeRush.Options;
using DevExpress.CodeRush.Options.Categories;
using DevExpress.CodeRush.Platform;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace DevExpress.CodeAnalysis.Html.Features.Navigation {
	abstract class BaseHtmlNavigationProvider : INavigationProvider, INamedProvider, IFilterable, ILanguageFeature {
		/// <summary>
		/// GetHtmlContext dereferences this property on every call, so neither entry point works
		/// until composition has set it.
		/// </summary>
		[Import]
		protected IHtmlLanguageService HtmlLanguageService {
			get;
			set;
		}
		public Task CollectNavigationLocations(DevExpress.CodeAnalysis.Workspaces.IProviderContext context, INavigationLocationsCollector collector) {
			var navContext = GetHtmlContext(context);
			return CollectNavigationLocationsAsync(navContext, collector);
		}
		public Task<bool> IsAvailable(DevExpress.CodeAnalysis.Workspaces.IProviderContext context) {
			var navContext = GetHtmlContext(context);
			return IsAvailableAsync(navContext);
		}
		/// <summary>
		/// A new context is built on every call and nothing is cached. The HTML document is looked
		/// up by the active document's file path, which is null when there is no active document.
		/// The context object must also implement ICodeAnalysisDocumentProvider, or the cast throws
		/// InvalidCastException.
		/// </summary>
		HtmlNavigationProviderContext GetHtmlContext(DevExpress.CodeAnalysis.Workspaces.IProviderContext context) {
			return new HtmlNavigationProviderContext(HtmlLanguageService.GetDocument(context.ActiveDocument?.FilePath),
				((ICodeAnalysisDocumentProvider)context).GetDocument(),
				context.SelectionSpan,
				context.CancellationToken);
		}
		public IEnumerable<INavigationLocationSearchRule> GetAvailableFilters() {
			return Enumerable.Empty<INavigationLocationSearchRule>();
		}
		public IEnumerable<INavigationLocationSearchRule> GetDefaultFilters() {
			return Enumerable.Empty<INavigationLocationSearchRule>();
		}
		public Task<string> GetHeaderText(INavigationProviderContext context) {
			return Task.FromResult(string.Empty);
		}
		public IEnumerable<INavigationLocationSortingRule> GetSortingRules() {
			return Enumerable.Empty<INavigationLocationSortingRule>();
		}
		public bool CanPinResult { get { return true; } }
		/// <summary>
		/// Virtual with an empty default so derived providers can supply their own filter text or
		/// language.
		/// </summary>
		public virtual string FilterText => string.Empty;
		public virtual string Language => string.Empty;
		public bool ShowEmptyListByDefault { get { return false; } }
		public bool ShowRecentItems { get { return false; } }
		public virtual bool NavigateSingleLocationInShortcut => true;
		public bool SortLocationsAlphabetically { get { return true; } }
		public bool UseTextUnderCaretInFilter { get { return false; } }
		/// <summary>
		/// Derived providers do the real work in these two methods, which receive the HTML context
		/// built by GetHtmlContext.
		/// </summary>
		public abstract System.Threading.Tasks.Task<bool> IsAvailableAsync(HtmlNavigationProviderContext context);
		public abstract System.Threading.Tasks.Task CollectNavigationLocationsAsync(HtmlNavigationProviderContext context, INavigationLocationsCollector collector);
		public abstract string Description { get; }
		public abstract string DisplayText { get; }
		public abstract string Name { get; }
	}
}
