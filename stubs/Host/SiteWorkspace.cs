// Stand-in for the editor host's workspace (the host is not served by any registry): a site folder
// becomes an AdhocWorkspace with a C# and a Visual Basic project. Every view gets the code-behind that
// System.Web.Razor generates for it in design-time mode, stored under the view's own path.
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Web.Razor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.CSharp;
using Microsoft.CodeAnalysis.Text;
using Microsoft.CodeAnalysis.VisualBasic;

namespace HostStandIn {
	public static class SiteWorkspace {
		static readonly string[] References = { "mscorlib", "System", "System.Core", "System.Web", "System.Web.Mvc", "System.Web.WebPages", "Microsoft.VisualBasic" };
		static readonly string[] ViewImports = { "System.Web.Mvc", "System.Web.Mvc.Ajax", "System.Web.Mvc.Html", "System.Web.Routing" };

		public static AdhocWorkspace Create(string siteFolder) {
			var workspace = new AdhocWorkspace();
			string runtimeFolder = Path.GetDirectoryName(typeof(object).Assembly.Location);
			var references = References.Select(name => MetadataReference.CreateFromFile(Path.Combine(runtimeFolder, name + ".dll"))).ToArray();
			ProjectId csharp = AddProject(workspace, "Site", LanguageNames.CSharp, new CSharpCompilationOptions(OutputKind.DynamicallyLinkedLibrary), references);
			ProjectId visualBasic = AddProject(workspace, "SiteVB", LanguageNames.VisualBasic, new VisualBasicCompilationOptions(OutputKind.DynamicallyLinkedLibrary), references);
			foreach(string path in Directory.GetFiles(siteFolder, "*", SearchOption.AllDirectories).OrderBy(p => p, StringComparer.Ordinal)) {
				string text = File.ReadAllText(path);
				switch(Path.GetExtension(path).ToLowerInvariant()) {
					case ".cs":
						AddDocument(workspace, csharp, path, text);
						break;
					case ".vb":
						AddDocument(workspace, visualBasic, path, text);
						break;
					case ".cshtml":
						AddDocument(workspace, csharp, path, GenerateCodeBehind(path, text, new CSharpRazorCodeLanguage()));
						break;
					case ".vbhtml":
						AddDocument(workspace, visualBasic, path, GenerateCodeBehind(path, text, new VBRazorCodeLanguage()));
						break;
				}
			}
			return workspace;
		}
		static ProjectId AddProject(AdhocWorkspace workspace, string name, string language, CompilationOptions options, MetadataReference[] references) {
			var info = ProjectInfo.Create(ProjectId.CreateNewId(), VersionStamp.Create(), name, name, language, compilationOptions: options, metadataReferences: references);
			return workspace.AddProject(info).Id;
		}
		static void AddDocument(AdhocWorkspace workspace, ProjectId project, string path, string text) {
			var loader = TextLoader.From(TextAndVersion.Create(SourceText.From(text), VersionStamp.Create(), path));
			workspace.AddDocument(DocumentInfo.Create(DocumentId.CreateNewId(project), Path.GetFileName(path), loader: loader, filePath: path));
		}
		/// <summary>
		/// The view's code-behind as System.Web.Razor generates it for an MVC view in design-time
		/// mode, printed with the language's CodeDom provider.
		/// </summary>
		public static string GenerateCodeBehind(string path, string text, RazorCodeLanguage language) {
			var host = new RazorEngineHost(language) { DefaultBaseClass = "System.Web.Mvc.WebViewPage", DesignTimeMode = true };
			foreach(string import in ViewImports)
				host.NamespaceImports.Add(import);
			string className = "_Page_" + new string(Path.GetFileNameWithoutExtension(path).Select(c => char.IsLetterOrDigit(c) ? c : '_').ToArray());
			GeneratorResults results;
			using(var reader = new StringReader(text))
				results = new RazorTemplateEngine(host).GenerateCode(reader, className, "ASP", path);
			var writer = new StringWriter();
			using(var provider = (CodeDomProvider)Activator.CreateInstance(language.CodeDomProviderType))
				provider.GenerateCodeFromCompileUnit(results.GeneratedCode, writer, new CodeGeneratorOptions());
			return writer.ToString();
		}
	}
}
