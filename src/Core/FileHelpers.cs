using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Velletra.Base.Core
{
    public static class FileHelpers
    {
		/// <summary>
		/// Empties the folder but keeps it: every subfolder is deleted and every file removed,
		/// while the folder itself is left in place.
		/// </summary>
		public static void ClearDirectory(string directory)
		{
			var subDirs = System.IO.Directory.GetDirectories(directory);

			foreach (var subDir in subDirs)
			{
				// Children are emptied before deletion because Directory.Delete without the
				// recursive flag throws on a non-empty folder.
				ClearDirectory(subDir);
				System.IO.Directory.Delete(subDir);
			}

			// Files are taken after the subfolders are gone, so only top-level files remain to
			// delete here.
			var files = System.IO.Directory.GetFiles(directory);
			foreach (var file in files)
				System.IO.File.Delete(file);
		}

		public static void EnsureDirectoryExists(string directory)
		{
			if (!System.IO.Directory.Exists(directory))
				System.IO.Directory.CreateDirectory(directory);
		}
		
		public static string ToValidFileNameNoExtension(string fileName)
		{
			// Strip out invalid characters
			var invalidChars = System.IO.Path.GetInvalidFileNameChars();
			foreach (var c in invalidChars)
				fileName = fileName.Replace(c.ToString(), "");

			// Strip slashes specifically
			fileName = fileName.Replace("/", "");
			fileName = fileName.Replace("\\", "");

			return fileName;
		}

		/// <summary>
		/// Tries prefix_1 up to prefix_399 and returns the first name with no directory there; the
		/// directory is not created, so two callers can get the same path.
		/// </summary>
		public static string FindNextIncrementalDirectory(string path, string prefix)
		{
			for (int i = 1; i < 400; i++)
			{
				string nextpath = System.IO.Path.Combine(path, prefix + "_" + i);

				if (!System.IO.Directory.Exists(nextpath))
					return nextpath;
			}

			// Reached only when all 399 candidate names are already taken.
			throw new System.NotImplementedException("Too many directories already there ('" + path + "', '" + prefix + "'; move them or something if you want more.");
		}

		/// <summary>
		/// Example: prefix "log", postfix "run", extension ".txt" gives "log_1_run.txt", then
		/// "log_2_run.txt"; an empty prefix or postfix drops that part and its underscore.
		/// </summary>
		public static string FindNextIncrementalFile(string path, string prefix, string postfix, string extensionWithDot)
		{
			for (int i = 1; i < 400; i++)
			{
				string nextpath = System.IO.Path.Combine(path, (string.IsNullOrEmpty(prefix) ? "" : prefix + "_") + i +
					(string.IsNullOrEmpty(postfix) ? "" : "_" + postfix) + extensionWithDot);

				if (!System.IO.File.Exists(nextpath))
					return nextpath;
			}

			// Notably we do not throw, unlike with directories
			return null;
		}

		/// <summary>
		/// Same search as FindNextIncrementalFile, but returns the path without the postfix and
		/// extension, e.g. "dir\log_3" when "dir\log_3_run.txt" is free.
		/// </summary>
		public static string FindNextIncrementalFileRoot(string path, string prefix, string postfix, string extensionWithDot)
		{
			for (int i = 1; i < 400; i++)
			{
				string nextpath = System.IO.Path.Combine(path, (string.IsNullOrEmpty(prefix) ? "" : prefix + "_") + i +
					(string.IsNullOrEmpty(postfix) ? "" : "_" + postfix) + extensionWithDot);

				string nextRoot = System.IO.Path.Combine(path, (string.IsNullOrEmpty(prefix) ? "" : prefix + "_") + i);

				if (!System.IO.File.Exists(nextpath))
					return nextRoot;
			}

			// Notably we do not throw, unlike with directories
			return null;
		}

		/// Returns a stream of options for combining the anchor path (i.e. the folder this project is in) and the target path (possibly absolute or relative, with various forms of .. or similar going on)
		public static IEnumerable<string> GetFilePathCombinationOptions(string anchor, string target)
		{
			// Various things can be weird here, return early if we are in a weird state
			if (string.IsNullOrWhiteSpace(target)) yield break;

			// No anchor path given?  Give back the target
			if (string.IsNullOrWhiteSpace(anchor))
			{
				yield return target;
				yield break;
			}

			// Check for invalid path characters
			if ((System.IO.Path.GetInvalidPathChars().Any(c => target.Contains(c) || anchor.Contains(c))))
				yield break;

			// Turn the anchor into a directory if it isn't already
			if (!System.IO.Directory.Exists(anchor))
				anchor = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(anchor)); // Do this early in case we have a directory-climb

			// Absolute path option check
			if (System.IO.Path.IsPathRooted(target))
			{
				// Check if the absolute path already exists
				var root = System.IO.Path.GetPathRoot(target);
				// A bare root such as "C:\" is not offered as a file candidate.
				if (root.Length < target.Length) // Ignore just-the-root
				{
					yield return target;

					// Chew off the root in attempt to find this again
					target = target.Substring(root.Length);
				}
			}

			// Next, check <anchorpath></targetpath>
			target = target.Replace(System.IO.Path.AltDirectorySeparatorChar, System.IO.Path.DirectorySeparatorChar);
			// RemoveEmptyEntries drops the blanks that doubled or leading separators would leave.
			var targetSplit = target.Split(new char[] { System.IO.Path.DirectorySeparatorChar }, System.StringSplitOptions.RemoveEmptyEntries);

			// Goes from the shortest tail to the full target: for "a\b\c.png" it yields
			// anchor\c.png, then anchor\b\c.png, then anchor\a\b\c.png.
			for (int skip = targetSplit.Length-1;skip >= 0;skip--)
				yield return System.IO.Path.Combine(anchor, string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), targetSplit.Skip(skip)));

			// Try the parent directory of the anchor as well
			var upanchor = System.IO.Path.GetDirectoryName(anchor);
			// GetDirectoryName returns null at a root, and in that case there is no parent to try.
			if (upanchor != null)
				for (int skip = (targetSplit.Length) - 1; skip >= 0; skip--)
					yield return System.IO.Path.Combine(upanchor, string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), targetSplit.Skip(skip)));
		}

		/// 'Anchor' is the path to the file doing the searching (one file up), target is what they want to reference (probably a texture)
		public static string SearchForFileGivenAnchorAndTargetPaths(string anchor, string target)
		{
			// Set only by NotSupportedException, which is thrown for malformed paths; IO and
			// access errors just move on to the next candidate.
			bool doneSomeInvalidIo = false;

			// The outer catch covers exceptions thrown while the lazy enumerator runs, such as
			// GetFullPath on the anchor, which the inner try does not cover.
			try {
			foreach (var op in GetFilePathCombinationOptions(anchor, target))
			{
				try {
					if (System.IO.File.Exists(op))
						return op;
				}
				catch (System.IO.IOException)
				{ }
				catch (System.UnauthorizedAccessException)
				{ }
				catch (System.NotSupportedException)
				{ doneSomeInvalidIo = true; }
			}
			}
			catch (System.IO.IOException)
			{ }
			catch (System.UnauthorizedAccessException)
			{ }
			catch (System.NotSupportedException)
			{ doneSomeInvalidIo = true; }

			// The warning fires only when nothing matched and a malformed path was seen.
			if(doneSomeInvalidIo)
				DebugOutput.Warning("Invalid texture path searched: " + target);

			return null;
		}

		public static void CopyAllDirectoryContents(string fromDir, string toDir)
		{
			DirectoryInfo source = new DirectoryInfo(fromDir);
			DirectoryInfo target = new DirectoryInfo(toDir);

			CopyAll(source, target);
		}

		private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
		{
			Directory.CreateDirectory(target.FullName);

			// Copy each file into the new directory.
			foreach (var fi in source.GetFiles())
			{
				// Existing target files are overwritten.
				var newFile = fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
				// Copies keep the source's attributes, so read-only is cleared to let later writes
				// or deletes succeed.
				newFile.IsReadOnly = false;
			}

			// Copy each subdirectory using recursion.
			foreach (var diSourceSubDir in source.GetDirectories())
			{
				// CreateSubdirectory succeeds when the folder already exists, so copying into a
				// filled target merges the contents.
				DirectoryInfo nextTargetSubDir = target.CreateSubdirectory(diSourceSubDir.Name);
				CopyAll(diSourceSubDir, nextTargetSubDir);
			}
		}
	}
}
