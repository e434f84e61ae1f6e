/*
 * Pairs a file path with the text ToString returns, which defaults to the path's file name, so
 * "addins/a.dll" shows as "a.dll".
 */
using System.IO;

namespace AddinManagement {
	internal class FileEntry {
		public string FilePath;
		private string displayName;

		public FileEntry(string filePath) {
			FilePath = filePath;
			displayName = Path.GetFileName(FilePath);
		}

		public FileEntry(string filePath, string displayName) {
			FilePath = filePath;
			this.displayName = displayName;
		}

		public override string ToString() => displayName;
	}
}
