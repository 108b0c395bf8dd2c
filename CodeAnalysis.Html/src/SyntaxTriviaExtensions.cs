/*
 * ContainsEndLine tests only the trivia kind. Only newline trivia counts, whatever text any other
 * trivia holds.
 */
namespace DevExpress.CodeAnalysis.Html {
	public static class SyntaxTriviaExtensions {
		public static bool IsKind(this SyntaxTrivia trivia, SyntaxKind kind) {
			return trivia.Kind == kind;
		}
		public static bool ContainsEndLine(this SyntaxTrivia trivia) {
			return trivia.IsKind(SyntaxKind.NewLineTrivia);
		}
	}
}
