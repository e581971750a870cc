namespace SELRODEX.Kaluza.Model
{
	using System;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Security.Permissions;
	using System.Windows;
	using SELRODEX.Kaluza.Core;

	/// <summary>
	/// A collection of file system utilities.
	/// </summary>
	public static class FileSystem
	{
		/// <summary>
		/// Compares two files using a series of quick checks to determine if the files are the same.
		/// </summary>
		/// <param name="path1">
		/// Full path to the first file.
		/// </param>
		/// <param name="path2">
		/// Full path to the second file.
		/// </param>
		/// <returns>
		/// Returns <see langword="true"/> if the files are the same; otherwise, returns
		/// <see langword="false"/>.
		/// </returns>
		public static bool CompareFiles(string path1, string path2)
		{
			// Return value true if same, otherwise false.
			bool returnValue = true;

			FileInfo fi1 = new FileInfo(path1);
			FileInfo fi2 = new FileInfo(path2);

			if (!fi1.Exists)
				throw new FileNotFoundException();
			if (!fi2.Exists)
				throw new FileNotFoundException();
			// The same full path means the same file, so there is no need to read it.
			if (fi1.FullName == fi2.FullName)
				return true;

			// Files of different lengths can never match, so this avoids reading their contents.
			if (fi1.Length != fi2.Length)
				return false;

			// Bytes directly from FileStreams
			byte[] file1byte = new byte[8192];
			byte[] file2byte = new byte[8192];

			using (FileStream fs1 = new FileStream(fi1.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, file1byte.Length, FileOptions.SequentialScan))
			using (FileStream fs2 = new FileStream(fi2.FullName, FileMode.Open, FileAccess.Read, FileShare.Read, file2byte.Length, FileOptions.SequentialScan))
			{
				while (true)
				{
					int count = fs1.Read(file1byte, 0, file1byte.Length);
					// Equal lengths were checked first, so the loop ends when the first stream is
					// exhausted.
					if (count <= 0)
						break;

					// Since both files have the same length, they will both read the same number of bytes.
					fs2.Read(file2byte, 0, file2byte.Length);
					// Only the count bytes read from the first file are compared. This relies on
					// the second read having filled at least as many bytes.
					for (int bytereader = 0; bytereader < count; bytereader++)
					{
						if (file1byte[bytereader] != file2byte[bytereader])
							return false;
					}
				}
			}

			return returnValue;
		}

		/// <summary>
		/// Copies a file to another file with a progress callback.
		/// </summary>
		/// <param name="from">
		/// The path of the original file.
		/// </param>
		/// <param name="to">
		/// The path of the copied file. The copy fails if there is
		/// already a file at this path.
		/// </param>
		/// <param name="progress">
		/// The callback procedure to which progress is reported.
		/// </param>
		/// <returns>
		/// A model message encapsulating an error that occurred during the copy or
		/// <see langword="null"/> if there was no error.
		/// </returns>
		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		public static ModelMessage CopyFileEx(string from, string to, CopyFileExProgress progress)
		{
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}

			if (to == null)
			{
				throw new ArgumentNullException("to");
			}

			// CopyFileEx watches this flag, but nothing here ever sets it to nonzero, so a copy
			// cannot be cancelled through it.
			int cancelled = 0;
			// The delegate is passed as opaque callback data and turned back into a delegate in
			// CopyFileExCallback. progress must stay referenced until the call returns.
			IntPtr progressCallback = Marshal.GetFunctionPointerForDelegate(progress);
			// FailIfExists makes an existing target an error, which CheckWin32Error reports as
			// ERROR_FILE_EXISTS.
			bool copied = SafeNativeMethods.CopyFileEx(from, to, CopyFileExCallback, progressCallback, ref cancelled, SafeNativeMethods.CopyFileFlags.FailIfExists);
			GC.KeepAlive(progress);
			if (copied)
			{
				return null;
			}

			return CheckWin32Error(from, to);
		}

		/// <summary>
		/// Creates path\name. Returns null on success, otherwise a message built from the Win32
		/// error.
		/// </summary>
		public static ModelMessage CreateDirectory(string path, string name)
		{
			string combined = Path.Combine(path, name);
			if (SafeNativeMethods.CreateDirectory(combined, IntPtr.Zero))
			{
				return null;
			}

			// A single-path operation, so the same path is passed as both source and destination
			// for the message.
			return CheckWin32Error(combined, combined);
		}

		/// <summary>
		/// Deletes a file.
		/// </summary>
		/// <param name="path">
		/// The path to the file to delete.
		/// </param>
		/// <param name="name">
		/// The name of the file, which will be combined with the path to obtain the
		/// full name of the file.
		/// </param>
		/// <returns>
		/// A model message encapsulating an error that occurred while deleting the file or
		/// <see langword="null"/> if there was no error.
		/// </returns>
		public static ModelMessage DeleteFile(string path, string name)
		{
			string combined = Path.Combine(path, name);
			if (SafeNativeMethods.DeleteFile(combined))
			{
				return null;
			}

			return CheckWin32Error(combined, combined);
		}

		/// <summary>
		/// Determines whether the specified file exists.
		/// </summary>
		/// <param name="path">
		/// The path to the file to check.
		/// </param>
		/// <param name="name">
		/// The name of the file, which will be combined with the path to obtain the
		/// full name of the file.
		/// </param>
		/// <returns>
		/// Whether the file exists.
		/// </returns>
		public static bool Exists(string path, string name)
		{
			string combined = Path.Combine(path, name);
			return File.Exists(combined);
		}

		/// <summary>
		/// Gets the size, in bytes, of the specified file.
		/// </summary>
		/// <param name="path">
		/// The full path to the file.
		/// </param>
		/// <returns>
		/// The size, in bytes, of the specified file, or <c>-1</c> if the file
		/// did not exist.
		/// </returns>
		public static long GetFileSize(string path)
		{
			FileInfo fi = new FileInfo(path);

			if (!fi.Exists)
			{
				return -1;
			}

			return fi.Length;
		}

		/// <summary>
		/// Moves a file from one location to another.
		/// </summary>
		/// <param name="from">
		/// The path of the original file.
		/// </param>
		/// <param name="to">
		/// The new path of the moved file.
		/// </param>
		/// <returns>
		/// A model message encapsulating an error that occurred during the move or
		/// <see langword="null"/> if there was no error.
		/// </returns>
		public static ModelMessage MoveFile(string from, string to)
		{
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}

			if (to == null)
			{
				throw new ArgumentNullException("to");
			}

			if (SafeNativeMethods.MoveFile(from, to))
			{
				return null;
			}

			return CheckWin32Error(from, to);
		}

        /// <summary>
        /// Removes a directory.
        /// </summary>
        /// <param name="path">
        /// The path to the directory to remove.
        /// </param>
        /// <param name="name">
        /// The name of the directory, which will be combined with the path to obtain the
        /// full name of the directory.
        /// </param>
        /// <returns>
        /// A model message encapsulating an error that occurred while removing the directory or
        /// <see langword="null"/> if there was no error.
        /// </returns>
        public static ModelMessage RemoveDirectory(string path, string name)
        {
            string combined = Path.Combine(path, name);
            if (SafeNativeMethods.RemoveDirectory(combined))
            {
                return null;
            }

            return CheckWin32Error(combined, combined);
        }

		/// <summary>
		/// Sets the attributes of the specified file to normal.
		/// </summary>
		/// <param name="path">
		/// The path to the file to check.
		/// </param>
		/// <param name="name">
		/// The name of the file, which will be combined with the path to obtain the
		/// full name of the file.
		/// </param>
		/// <returns>
		/// A model message encapsulating an error that occurred while setting the attributes
		/// or <see langword="null"/> if there was no error.
		/// </returns>
		public static ModelMessage SetFileAttributeNormal(string path, string name)
		{
			string combined = Path.Combine(path, name);

			// Any exception while reading or setting attributes becomes the same message, just as
			// a missing file does.
			try
			{
				FileInfo fi = new FileInfo(combined);
				if (!fi.Exists)
				{
					return ModelMessages.CannotSetFileAttribute(combined);
				}

				// Clearing read-only and other attributes lets a following delete succeed.
				fi.Attributes = FileAttributes.Normal;
				return null;
			}
			catch (Exception)
			{
				return ModelMessages.CannotSetFileAttribute(combined);
			}
		}

		/// <summary>
		/// Opens or creates a file for modification.
		/// </summary>
		/// <param name="path">
		/// The path to the file to open or create.
		/// </param>
		/// <param name="name">
		/// The name of the file, which will be combined with the path to obtain the
		/// full name of the file.
		/// </param>
		/// <returns>
		/// Always <see langword="null"/>.
		/// </returns>
		public static ModelMessage Touch(string path, string name)
		{
			string combined = Path.Combine(path, name);
			// OpenOrCreate leaves existing contents untouched and creates an empty file if none
			// exists. Exceptions propagate instead of becoming a message.
			using (new FileStream(combined, FileMode.OpenOrCreate))
			{ }

			return null;
		}

		/// <summary>
		/// Retrieves and translates any Win32 error that occurred.
		/// </summary>
		/// <param name="from">
		/// The path of the source of the operation that caused the error.
		/// </param>
		/// <param name="to">
		/// The destination path of the operation. May be just the same as
		/// <paramref name="from"/> if the operation only takes a single path.
		/// </param>
		/// <returns>
		/// A model message encapsulating the converted Win32 error.
		/// </returns>
		[SecurityPermission(SecurityAction.Demand, Flags = SecurityPermissionFlag.UnmanagedCode)]
		private static ModelMessage CheckWin32Error(string from, string to)
		{
			// We must fetch the error here, as anything we do could overwrite it.
			int error = Marshal.GetLastWin32Error();

			// Each message gets the path that the error code concerns: a missing source or a
			// sharing problem names from, while name and existence conflicts name to.
			switch (error)
			{
				// ERROR_FILE_NOT_FOUND
				case 2:
					return ModelMessages.FileNotFound1(from);

				// ERROR_PATH_NOT_FOUND
				case 3:
					return ModelMessages.PathNotFound1(from);

				// ERROR_SHARING_VIOLATION
				case 32:
					return ModelMessages.SharingViolation1(from);

				// ERROR_FILE_EXISTS
				case 80:
					return ModelMessages.AlreadyExists2(to);

				// ERROR_INVALID_NAME
				case 123:
					return ModelMessages.InvalidName(to);

                // ERROR_DIR_NOT_EMPTY
                case 145:
                    return ModelMessages.DirNotEmpty(from);

				// ERROR_ALREADY_EXISTS
				case 183:
					return ModelMessages.AlreadyExists1(to);

				default:
					// Unmapped codes keep the raw number in the message.
					return ModelMessages.UnexpectedWindowsError(from, error);
			}
		}

		/// <summary>
		/// The progress callback procedure for the <see cref="CopyFileEx"/> method.
		/// </summary>
		/// <param name="totalSize">
		/// The size, in bytes, of the file.
		/// </param>
		/// <param name="totalTransferred">
		/// The total number of bytes transferred from the source file to the
		/// destination file since the copy operation began.
		/// </param>
		/// <param name="streamSize">
		/// The total size, in bytes, of the current file stream.
		/// </param>
		/// <param name="streamTransferred">
		/// The total number of bytes in the current stream that have been
		/// transferred from the source file to the destination file since the
		/// copy operation began.
		/// </param>
		/// <param name="streamNumber">
		/// The number that identifies the current stream.
		/// </param>
		/// <param name="callback">
		/// Why this callback callback is being provided.
		/// </param>
		/// <param name="source">
		/// A handle to the source file.
		/// </param>
		/// <param name="destination">
		/// A handle to the destination file.
		/// </param>
		/// <param name="data">
		/// The value that was passed by the <paramref name="CopyFileEx"/> function.
		/// </param>
		/// <returns>
		/// A result indicating how the file copy should proceed. This can be one of the members of the
		/// <see cref="SafeNativeMethods.CopyProgressResult"/> enumeration.
		/// </returns>
		private static SafeNativeMethods.CopyProgressResult CopyFileExCallback(long totalSize, long totalTransferred, long streamSize, long streamTransferred, uint streamNumber, SafeNativeMethods.CopyProgressCallbackReason callback, IntPtr source, IntPtr destination, IntPtr data)
		{
			// Converts the pointer back into a delegate.
			var progressCallback = (CopyFileExProgress)Marshal.GetDelegateForFunctionPointer(data, typeof(CopyFileExProgress));
			// Only the running byte total is reported. Every callback reason is handled the same
			// way.
			progressCallback(totalTransferred);

			return SafeNativeMethods.CopyProgressResult.Continue;
		}
	}
}
