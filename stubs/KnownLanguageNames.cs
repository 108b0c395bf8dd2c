// Stand-in for the host platform's language table (not served by any registry): maps a file name or
// extension to the names of its language, embedded language and template engine.
using System;
using System.IO;

namespace DevExpress.CodeRush.Platform {
	public static class KnownLanguageNames {
		static string GetExtension(string fileNameOrExtension) {
			if(string.IsNullOrEmpty(fileNameOrExtension))
				return string.Empty;
			string extension = Path.GetExtension(fileNameOrExtension);
			return (string.IsNullOrEmpty(extension) ? fileNameOrExtension : extension).ToLowerInvariant();
		}
		public static string GetLanguageFromFileNameOrExtension(string fileNameOrExtension) {
			switch(GetExtension(fileNameOrExtension)) {
				case ".html":
				case ".htm":
				case ".cshtml":
				case ".vbhtml":
				case ".aspx":
				case ".ascx":
				case ".master":
					return "HTML";
				case ".cs":
					return "C#";
				case ".vb":
					return "Visual Basic";
			}
			return null;
		}
		public static string GetEmbeddedLanguageFromFileNameOrExtension(string fileNameOrExtension) {
			switch(GetExtension(fileNameOrExtension)) {
				case ".cshtml":
					return "C#";
				case ".vbhtml":
					return "Visual Basic";
			}
			return null;
		}
		public static string GetTemplateEngineNameFromFileNameOrExtension(string fileNameOrExtension) {
			switch(GetExtension(fileNameOrExtension)) {
				case ".cshtml":
				case ".vbhtml":
					return "Razor";
			}
			return null;
		}
	}
}
