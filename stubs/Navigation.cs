// Stand-ins for the host extension's navigation types (the host is not served by any registry): the
// interfaces declare only what the host calls; the features' providers implement them.
using System.Threading.Tasks;
using DevExpress.CodeAnalysis.Workspaces;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeRush.Foundation.Navigation {
	using DevExpress.CodeAnalysis.Navigation;
	public interface INavigationProvider {
		Task<bool> IsAvailable(IProviderContext context);
		Task CollectNavigationLocations(IProviderContext context, INavigationLocationsCollector collector);
	}
	public interface INavigationProviderContext { }
}
namespace DevExpress.CodeRush.Core {
	public interface INamedProvider {
		string Name { get; }
	}
}
namespace DevExpress.CodeAnalysis.Utils {
	public interface IFilterable { }
}
namespace DevExpress.CodeRush.Options {
	public interface ILanguageFeature { }
}
namespace DevExpress.CodeRush.Options.Categories {
	public interface INavigationLocationSearchRule { }
	public interface INavigationLocationSortingRule { }
}
namespace DevExpress.CodeAnalysis.Navigation {
	public interface INavigationLocationsCollector {
		void Add(ILocationWithInfo location);
	}
	public interface ILocationWithInfo {
		string FilePath { get; }
		int Line { get; }
		int Offset { get; }
	}
	public interface ILocationInfo { }
	public enum IconKind {
		GoToRelatedView
	}
	public sealed class SyntaxLocationInfo : ILocationInfo {
		public string SyntaxString { get; set; }
		public IconKind IconKind { get; set; }
	}
	public interface INavigationService {
		Task NavigateToSource(string filePath, TextSpan span, bool preview);
	}
}
