/*
 * Test helper that gathers named markup and code sources in two case-insensitive maps and records
 * which file carried a selection marker and where it was. Reset must run before any file is added,
 * since the maps are created only there. AddFile sends a name to the markup map when the
 * platform's language lookup reports HTML, and to the code map otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.CodeAnalysis.Text;

namespace DevExpress.CodeAnalysis.Html.Tests {
	public class HtmlFilesTestHelper {
		public const string DefaultHtmlFileName = "test.html";
		public const string DefaultCsHtmlFileName = "test.cshtml";
		public const string DefaultVbHtmlFileName = "test.vbhtml";
		private Dictionary<string, string> markupFileMap;
		private Dictionary<string, string> codeFileMap;
		private string activeFileName;
		private TextSpan selection;
		/// <summary>
		/// Reset clears neither the active file name nor the selection, so they carry over from
		/// earlier files.
		/// </summary>
		public void Reset() {
			markupFileMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			codeFileMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}
		public void AddFile(string fileName, string source) {
			if(IsHtmlFile(fileName))
				AddMarkupFile(fileName, source);
			else
				AddCodeFile(fileName, source);
		}
		public void AddFile(string source) {
			AddFile(DefaultHtmlFileName, source);
		}
		public void AddCodeFile(string fileName, string source) {
			// TryGetSelectionSpan can rewrite source through ref before it is stored. The last
			// added file that carries a selection becomes the active file, and adding a name again
			// overwrites its source.
			if(DevExpress.CodeAnalysis.Tests.TestSolutionHelper.TryGetSelectionSpan(ref source, out TextSpan span)) {
				activeFileName = fileName;
				selection = span;
			}
			codeFileMap[fileName] = source;
		}
		public void AddMarkupFile(string fileName, string source) {
			if(DevExpress.CodeAnalysis.Tests.TestSolutionHelper.TryGetSelectionSpan(ref source, out TextSpan span)) {
				activeFileName = fileName;
				selection = span;
			}
			markupFileMap[fileName] = source;
		}
		/// <summary>
		/// If no file carried a selection, this returns a null name and a default span.
		/// </summary>
		public string GetActiveFileName(out TextSpan caretSpan) {
			caretSpan = selection;
			return activeFileName;
		}
		private bool IsHtmlFile(string fileName) {
			return DevExpress.CodeRush.Platform.KnownLanguageNames.GetLanguageFromFileNameOrExtension(fileName) == "HTML";
		}
		public string[] GetCodeFiles() {
			return codeFileMap.Values.ToArray();
		}
		public string[] GetCodeFileNames() {
			return codeFileMap.Keys.ToArray();
		}
		public string[] GetMarkupFiles() {
			return markupFileMap.Values.ToArray();
		}
		public string[] GetMarkupFileNames() {
			return markupFileMap.Keys.ToArray();
		}
	}
}
