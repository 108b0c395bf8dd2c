// Stand-ins for the host extension's context providers, parameters and workspace services (the host is
// not served by any registry): only the members that the features call or override.
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.CodeAnalysis.Workspaces;
using DevExpress.CodeRush.Foundation.Parameters;
using DevExpress.CodeRush.TextEditor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeRush.Foundation.Contexts {
	public abstract class DefaultContextProvider {
		public abstract string Name { get; }
		public abstract string Description { get; }
		public abstract string Language { get; }
		public abstract string Category { get; }
		public abstract Task<bool> IsSatisfiedAsync(IProviderContext context, ParameterCollection parameters);
		public virtual ParameterCollection GetParameters() {
			return new ParameterCollection();
		}
	}
	/// <summary>
	/// Exports a context provider under the one contract the host asks for.
	/// </summary>
	public sealed class ExportContextProviderAttribute : ExportAttribute {
		public ExportContextProviderAttribute() : base(typeof(DefaultContextProvider)) { }
	}
}
namespace DevExpress.CodeRush.Foundation.Parameters {
	public sealed class Parameter {
		internal Parameter(string name, string description, object defaultValue, bool isOptional) {
			Name = name;
			Description = description;
			DefaultValue = defaultValue;
			IsOptional = isOptional;
		}
		public string Name { get; }
		public string Description { get; }
		public object DefaultValue { get; }
		public bool IsOptional { get; }
		/// <summary>
		/// Set by the host from the user's settings; null leaves the default in force.
		/// </summary>
		public object Value { get; set; }
	}
	public sealed class ParameterCollection : Collection<Parameter> {
		public static Parameter CreateParameter<T>(string name, string description, T defaultValue, bool isOptional) {
			return new Parameter(name, description, defaultValue, isOptional);
		}
		public string GetString(string name) {
			Parameter parameter = this.FirstOrDefault(p => p.Name == name);
			return (parameter?.Value ?? parameter?.DefaultValue) as string;
		}
	}
}
namespace DevExpress.CodeAnalysis.Workspaces {
	public interface IProviderContext {
		ITextDocument ActiveDocument { get; }
		TextSpan SelectionSpan { get; }
		CancellationToken CancellationToken { get; }
	}
	public interface ICodeAnalysisDocumentProvider {
		Document GetDocument();
	}
	public interface IActiveContextServices {
		Document GetActiveDocument();
		TextSpan GetSelectionSpan();
	}
	public static class DocumentExtensions {
		public static SemanticModel GetSemanticModelSync(this Document document) {
			return document.GetSemanticModelAsync().GetAwaiter().GetResult();
		}
		public static SyntaxNode GetSyntaxRootSync(this Document document) {
			return document.GetSyntaxRootAsync().GetAwaiter().GetResult();
		}
	}
}
