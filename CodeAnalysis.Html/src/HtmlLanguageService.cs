using System.ComponentModel.Composition;
using System.IO;
using DevExpress.CodeRush.Platform;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html {
	/// <summary>
	/// Parses the markup file at the given path; a file that does not exist or holds no markup has no
	/// tree.
	/// </summary>
	[Export(typeof(IHtmlLanguageService))]
	public sealed class HtmlLanguageService : IHtmlLanguageService {
		public SyntaxTree GetDocument(string filePath) {
			if(!File.Exists(filePath) || KnownLanguageNames.GetLanguageFromFileNameOrExtension(filePath) != "HTML")
				return null;
			return SyntaxFactory.ParseTree(SourceText.From(File.ReadAllText(filePath)), filePath);
		}
	}
}
