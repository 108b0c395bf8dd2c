/*
 * Contract that returns the SyntaxTree for a file given its path.
 */
namespace DevExpress.CodeAnalysis.Html {
    public interface IHtmlLanguageService {
        SyntaxTree GetDocument(string filePath);
    }
}
