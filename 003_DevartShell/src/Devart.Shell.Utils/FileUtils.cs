using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Devart.Shell.Utils
{
	/// <summary>
	/// File and path helpers of the shell.
	/// </summary>
	public static class FileUtils
	{
		/// <summary>
		/// A path for a new folder under the user's temporary folder; the folder is not created.
		/// </summary>
		public static string GenerateTempDirectoryPath()
		{
			return Path.Combine(Path.GetTempPath(), "Devart" + Guid.NewGuid().ToString("N"));
		}

		/// <summary>
		/// Deletes the folder with its content; a folder that cannot be deleted is traced.
		/// </summary>
		public static void DeleteTemporaryDirectory(string path)
		{
			try
			{
				if (Directory.Exists(path))
					Directory.Delete(path, true);
			}
			catch (Exception ex)
			{
				Tracer.WriteException(ex);
			}
		}

		public static string GetShortPath(string path)
		{
			return GetShortPath(path, 60);
		}

		/// <summary>
		/// Shortens a path to at most maxLength characters by putting "..." in place of folders
		/// after the root, keeping the file name: "C:\...\Folder\File.txt".
		/// </summary>
		public static string GetShortPath(string path, int maxLength)
		{
			if (string.IsNullOrEmpty(path) || path.Length <= maxLength)
				return path;
			const string ellipsis = "...";
			char separator = Path.DirectorySeparatorChar;
			string[] parts = path.Split(separator, Path.AltDirectorySeparatorChar);
			string fileName = parts[parts.Length - 1];
			if (parts.Length < 2 || fileName.Length + ellipsis.Length >= maxLength)
				return ellipsis + path.Substring(path.Length - Math.Max(0, maxLength - ellipsis.Length));
			string head = parts[0] + separator + ellipsis;
			string tail = separator + fileName;
			for (int i = parts.Length - 2; i > 0; i--)
			{
				string candidate = separator + parts[i] + tail;
				if (head.Length + candidate.Length > maxLength)
					break;
				tail = candidate;
			}
			string result = head + tail;
			return result.Length <= maxLength ? result : ellipsis + tail;
		}

		/// <summary>
		/// The length of the file in bytes, at most int.MaxValue.
		/// </summary>
		public static int GetFileLength(string fileName)
		{
			long length = new FileInfo(fileName).Length;
			return length > int.MaxValue ? int.MaxValue : (int)length;
		}

		/// <summary>
		/// The encoding shown by the file's byte order mark; Encoding.Default without one.
		/// </summary>
		public static Encoding GetFileEncoding(string fileName)
		{
			byte[] bom = new byte[4];
			int read;
			using (FileStream stream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				read = stream.Read(bom, 0, 4);
			if (read >= 3 && bom[0] == 0xEF && bom[1] == 0xBB && bom[2] == 0xBF)
				return Encoding.UTF8;
			if (read >= 4 && bom[0] == 0xFF && bom[1] == 0xFE && bom[2] == 0 && bom[3] == 0)
				return Encoding.UTF32;
			if (read >= 2 && bom[0] == 0xFF && bom[1] == 0xFE)
				return Encoding.Unicode;
			if (read >= 2 && bom[0] == 0xFE && bom[1] == 0xFF)
				return Encoding.BigEndianUnicode;
			return Encoding.Default;
		}

		/// <summary>
		/// Splits a full file name into its folder and its file name.
		/// </summary>
		public static void DecomposePath(string fullPath, out string path, out string fileName)
		{
			path = Path.GetDirectoryName(fullPath) ?? string.Empty;
			fileName = Path.GetFileName(fullPath);
		}

		/// <summary>
		/// The files matching the pattern; a missing folder gives none.
		/// </summary>
		public static string[] GetFiles(string path, string searchPattern, bool recursive)
		{
			if (string.IsNullOrEmpty(path) || !Directory.Exists(path))
				return new string[0];
			return Directory.GetFiles(path, searchPattern, recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly);
		}

		/// <summary>
		/// Doubles every '&amp;' so a caption shows it instead of underlining the next letter.
		/// </summary>
		public static string DuplicateMnemonicChar(string text)
		{
			return text == null ? null : text.Replace("&", "&&");
		}

		/// <summary>
		/// The characters not allowed in file names (withPath false) or paths, as one readable
		/// string without control characters.
		/// </summary>
		public static string GetInvalidCharsString(bool withPath)
		{
			char[] chars = withPath ? Path.GetInvalidPathChars() : Path.GetInvalidFileNameChars();
			StringBuilder sb = new StringBuilder();
			List<char> seen = new List<char>();
			foreach (char c in chars)
			{
				if (char.IsControl(c) || seen.Contains(c))
					continue;
				seen.Add(c);
				if (sb.Length > 0)
					sb.Append(' ');
				sb.Append(c);
			}
			return sb.ToString();
		}
	}
}
