// Stand-ins for the analysis framework's language feature registry and naming services (not served by
// any registry).
using System.ComponentModel.Composition;
using Microsoft.CodeAnalysis;

namespace DevExpress.CodeAnalysis.LanguageSyntax {
	public interface ILanguageSyntaxService { }
	/// <summary>
	/// The syntax rules of one language, for the language version that the parse options name.
	/// </summary>
	public sealed class LanguageSyntaxService : ILanguageSyntaxService {
		public LanguageSyntaxService(string language, ParseOptions options = null) {
			Language = language;
			Options = options;
		}
		public string Language { get; }
		public ParseOptions Options { get; }
		public ILanguageSyntaxService GetSyntaxVersionService(ParseOptions options) {
			return new LanguageSyntaxService(Language, options);
		}
	}
	public interface ILanguageFeatures {
		T GetFeature<T>(string language) where T : class;
	}
	[Export(typeof(ILanguageFeatures))]
	public sealed class LanguageFeatures : ILanguageFeatures {
		public T GetFeature<T>(string language) where T : class {
			if(language == LanguageNames.CSharp || language == LanguageNames.VisualBasic)
				return new LanguageSyntaxService(language) as T;
			return null;
		}
	}
}
namespace DevExpress.CodeAnalysis.Naming {
	public enum NamingConventionType {
		Local,
		Parameter,
		Field,
		Property,
		Method,
		Type
	}
	public interface INamingServices {
		string GetPrefix(NamingConventionType type, string language);
		string GetSuffix(NamingConventionType type, string language);
	}
	/// <summary>
	/// The host's default naming options, which set no prefix or suffix for any kind of name.
	/// </summary>
	[Export(typeof(INamingServices))]
	public sealed class NamingServices : INamingServices {
		public string GetPrefix(NamingConventionType type, string language) {
			return string.Empty;
		}
		public string GetSuffix(NamingConventionType type, string language) {
			return string.Empty;
		}
	}
	public static class NamingExtensions {
		/// <summary>
		/// The kind of name that the node declares or refers to; null without a semantic model or
		/// for a symbol that no naming convention covers.
		/// </summary>
		public static NamingConventionType? GetNamingConvention(this SyntaxNode node, ISemanticModel semantic) {
			if(node == null || semantic == null)
				return null;
			switch((semantic.GetDeclaredSymbol(node) ?? semantic.GetSymbolInfo(node).Symbol)?.Kind) {
				case SymbolKind.Local:
					return NamingConventionType.Local;
				case SymbolKind.Parameter:
					return NamingConventionType.Parameter;
				case SymbolKind.Field:
					return NamingConventionType.Field;
				case SymbolKind.Property:
					return NamingConventionType.Property;
				case SymbolKind.Method:
					return NamingConventionType.Method;
				case SymbolKind.NamedType:
					return NamingConventionType.Type;
			}
			return null;
		}
	}
}
