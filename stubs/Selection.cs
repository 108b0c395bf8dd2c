// Stand-ins for the host extension's selection engines and text editor (the host is not served by any
// registry). The C# and Visual Basic expanders grow a selection by one step over the Roslyn tree.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using DevExpress.CodeAnalysis.Selection;
using DevExpress.CodeRush.TextEditor;
using Microsoft.CodeAnalysis;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeRush.TextEditor {
	public interface ITextDocument {
		string FilePath { get; }
		Document GetCodeAnalysisDocument();
	}
	public interface ITextView {
		ITextDocument TextDocument { get; }
	}
}
namespace DevExpress.CodeRush.Foundation.Selection {
	public interface IAdvancedSelectionEngine {
		string GetLanguage();
		TextSpan ExpandSelection(ITextView textView, TextSpan selection);
		TextSpan ReduceSelection(ITextView textView, TextSpan selection);
		void SaveSelection(TextSpan textSpan);
		DuplicatedCode DuplicateSelection(DuplicateCodeContext context);
		DuplicatedCode DuplicateLine(DuplicateCodeContext context);
	}
	/// <summary>
	/// Keeps the selections that expanding left behind, so that reducing steps back through them.
	/// </summary>
	public abstract class BaseSelectionEngine {
		readonly Stack<TextSpan> savedSelections = new Stack<TextSpan>();
		protected void SaveSelection(TextSpan selection) {
			savedSelections.Push(selection);
		}
		protected TextSpan ReduceSelection(TextSpan selection) {
			return savedSelections.Count > 0 ? savedSelections.Pop() : selection;
		}
		public abstract string GetLanguage();
	}
}
namespace DevExpress.CodeAnalysis.Selection {
	public abstract class SyntaxTreeAdvancedSelection {
		/// <summary>
		/// The span of the innermost token or node that strictly contains the selection, else the
		/// selection as it is.
		/// </summary>
		public TextSpan ExpandSelection(SyntaxNode root, TextSpan selection) {
			SyntaxToken token = root.FindToken(selection.Start);
			if(token.Span.Contains(selection) && token.Span != selection)
				return token.Span;
			for(SyntaxNode node = token.Parent; node != null; node = node.Parent)
				if(node.Span.Contains(selection) && node.Span != selection)
					return node.Span;
			return selection;
		}
	}
}
namespace DevExpress.CodeAnalysis.CSharp.Selection {
	[Export]
	public sealed class CSharpAdvancedSelection : SyntaxTreeAdvancedSelection { }
}
namespace DevExpress.CodeAnalysis.VisualBasic.Selection {
	[Export]
	public sealed class VisualBasicAdvancedSelection : SyntaxTreeAdvancedSelection { }
}
