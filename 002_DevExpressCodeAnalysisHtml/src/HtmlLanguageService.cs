using System.ComponentModel.Composition;
using System.IO;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html {
	/// <summary>
	/// Parses the markup file at the given path; a file that does not exist has no tree.
	/// </summary>
	[Export(typeof(IHtmlLanguageService))]
	public sealed class HtmlLanguageService : IHtmlLanguageService {
		public SyntaxTree GetDocument(string filePath) {
			if(!File.Exists(filePath))
				return null;
			return SyntaxFactory.ParseTree(SourceText.From(File.ReadAllText(filePath)), filePath);
		}
	}
}
