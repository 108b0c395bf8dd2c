using System;
using System.IO;
using DevExpress.CodeAnalysis.Html.Tests;
using HostStandIn;
using Microsoft.CodeAnalysis.Text;

namespace Tests {
	/// <summary>
	/// Writes a site's files under a new lower-case temporary folder and starts the host on it, with
	/// the file that holds a selection marker open.
	/// </summary>
	static class TestSite {
		public static EditorHost Open(params string[] pathsAndSources) {
			var files = new HtmlFilesTestHelper();
			files.Reset();
			for(int i = 0; i < pathsAndSources.Length; i += 2)
				files.AddFile(pathsAndSources[i], pathsAndSources[i + 1]);
			string folder = Path.Combine(Path.GetTempPath(), "site" + Guid.NewGuid().ToString("N"));
			Write(folder, files.GetMarkupFileNames(), files.GetMarkupFiles());
			Write(folder, files.GetCodeFileNames(), files.GetCodeFiles());
			var host = new EditorHost(folder);
			string active = files.GetActiveFileName(out TextSpan selection);
			host.Open(Path.Combine(folder, active ?? string.Empty), selection);
			return host;
		}
		static void Write(string folder, string[] names, string[] sources) {
			for(int i = 0; i < names.Length; i++) {
				string path = Path.Combine(folder, names[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, sources[i]);
			}
		}
	}
}
