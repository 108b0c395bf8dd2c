// Stand-in for the analysis framework's test helper (not served by any registry): reads the selection
// marker "[|...|]" ("[||]" is a caret) out of a source text.
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Tests {
	public static class TestSolutionHelper {
		public static bool TryGetSelectionSpan(ref string source, out TextSpan span) {
			span = default(TextSpan);
			int start = source.IndexOf("[|");
			int end = start < 0 ? -1 : source.IndexOf("|]", start + 2);
			if(end < 0)
				return false;
			span = TextSpan.FromBounds(start, end - 2);
			source = source.Remove(end, 2).Remove(start, 2);
			return true;
		}
	}
}
