using System;
using System.IO;

namespace Tests {
	/// <summary>
	/// Writes a site's files under a new lower-case temporary folder and returns that folder.
	/// </summary>
	static class TestSite {
		public static string Create(params string[] pathsAndTexts) {
			string folder = Path.Combine(Path.GetTempPath(), "site" + Guid.NewGuid().ToString("N"));
			for(int i = 0; i < pathsAndTexts.Length; i += 2) {
				string path = Path.Combine(folder, pathsAndTexts[i]);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				File.WriteAllText(path, pathsAndTexts[i + 1]);
			}
			return folder;
		}
	}
}
