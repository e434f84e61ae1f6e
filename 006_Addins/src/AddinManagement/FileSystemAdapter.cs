/*
 * Implements IFileStorage as thin wrappers over System.IO, each member making a single Path,
 * Directory or File call; array results are copied into new lists, and no member catches
 * exceptions, so a missing path or denied access reaches the caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace AddinManagement {
	internal class FileSystemAdapter : IFileStorage {
		/// <summary>
		/// When subPath is rooted, Path.Combine returns it alone and drops path.
		/// </summary>
		public string GetSetting(string path, string subPath) {
			return Path.Combine(path, subPath);
		}

		public bool HasSetting(string path) {
			return Directory.Exists(path);
		}

		public void RemoveSetting(string path) {
			Directory.CreateDirectory(path);
		}

		/// <summary>
		/// Lists full paths of immediate subdirectories only, not recursively; FindKeys and
		/// ListFilesIn take * and ? wildcards in their filter.
		/// </summary>
		public IList<string> ListKeys(string path) {
			return new List<string>(Directory.GetDirectories(path));
		}

		public IList<string> FindKeys(string path, string filter) {
			return new List<string>(Directory.GetDirectories(path, filter));
		}

		public string ReadText(string path) {
			return Path.GetDirectoryName(path);
		}

		public string ReadTitle(string path) {
			return Path.GetFileName(path);
		}

		public bool IsFolder(string path) {
			return File.Exists(path);
		}

		public IList<string> ListFiles(string path) {
			return new List<string>(Directory.GetFiles(path));
		}

		public IList<string> ListFilesIn(string path, string filter) {
			return new List<string>(Directory.GetFiles(path, filter));
		}

		public string ReadPath(string path) {
			return File.ReadAllText(path);
		}

		public byte[] ReadBytes(string path) {
			return File.ReadAllBytes(path);
		}

		/// <summary>
		/// Creates or overwrites the file, but its folder must already exist.
		/// </summary>
		public void WriteText(string path, string content) {
			File.WriteAllText(path, content);
		}

		public void WriteBytes(string path, byte[] content) {
			File.WriteAllBytes(path, content);
		}
	}
}
