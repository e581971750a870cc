using System;
using System.Runtime.InteropServices;

namespace SELRODEX.Kaluza.Core.Utilities {
	/// <summary>
	/// Generic utilities which require access to the Windows Desktop API.
	/// </summary>
	public static class ExplorerUtilities {
		#region Methods
		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		private static extern IntPtr ILCreateFromPathW(string pszPath);

		[DllImport("shell32.dll")]
		private static extern int SHOpenFolderAndSelectItems(IntPtr pidlFolder, int cild, IntPtr apidl, int dwFlags);

		[DllImport("shell32.dll")]
		private static extern void ILFree(IntPtr pidl);

		/// <summary>
		/// Opens a folder in Windows Explorer and pre-selects the file or folder in the Windows Explorer window.
		/// </summary>
		/// <param name="filePath">The file or folder to select.</param>
		/// <exception cref="ArgumentNullException"><paramref name="filePath"/> must not be blank or <see langword="null"/>.</exception>
		public static void OpenFolderAndSelectFile(string filePath) {
			if(string.IsNullOrWhiteSpace(filePath)) {
				throw new ArgumentNullException(nameof(filePath));
			}
			// Returns a shell item ID list that must be released with ILFree. The result is not
			// checked for a zero handle.
			IntPtr pidl = ILCreateFromPathW(filePath);

			// With cild 0 and no child list, the shell opens the parent folder of the item and
			// selects it.
			SHOpenFolderAndSelectItems(pidl, 0, IntPtr.Zero, 0);
			ILFree(pidl);
		}
		#endregion
	}
}
