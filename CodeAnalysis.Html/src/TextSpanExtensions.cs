/*
 * True only when span strictly contains otherSpan. Equal spans are rejected first because
 * TextSpan.Contains would accept them.
 */
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html {
	public static class TextSpanExtensions {
		public static bool NotEqualsAndContains(this TextSpan span, TextSpan otherSpan) {
			if(span == otherSpan)
				return false;
			return span.Contains(otherSpan);
		}
	}
}
