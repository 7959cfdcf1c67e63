/*
 * Reads the Windows file index of a path by opening the file for reading and querying its
 * by-handle information, then packs the two 32-bit halves into one 64-bit number; any exception on
 * the way yields 0.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace MiteNia
{
	class GetFileId
	{
		/// <summary>
		/// Values count up from 1, so FileInternalInformation is 6.
		/// </summary>
		public enum FILE_INFORMATION_CLASS
		{
			FileDirectoryInformation		= 1,
			FileFullDirectoryInformation,
			FileBothDirectoryInformation,
			FileBasicInformation,
			FileStandardInformation,
			FileInternalInformation
		}

		/// <summary>
		/// Sequential layout must match the native structure field for field, so fields may not be
		/// reordered.
		/// </summary>
		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct BY_HANDLE_FILE_INFORMATION
		{
			public uint FileAttributes;
			public System.Runtime.InteropServices.ComTypes.FILETIME CreationTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime;
			public System.Runtime.InteropServices.ComTypes.FILETIME LastWriteTime;
			public uint VolumeSerialNumber;
			public uint FileSizeHigh;
			public uint FileSizeLow;
			public uint NumberOfLinks;
			public uint FileIndexHigh;
			public uint FileIndexLow;
		}

		[StructLayoutAttribute(LayoutKind.Sequential)]
		public struct IO_STATUS_BLOCK
		{
			public IntPtr Status;
			public IntPtr Information;
		}

		[DllImport("ntdll.dll", SetLastError = true)]
		public static extern IntPtr NtQueryInformationFile(IntPtr fileHandle, ref IO_STATUS_BLOCK IoStatusBlock,
			IntPtr pInfoBlock, uint length, FILE_INFORMATION_CLASS fileInformation);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern Boolean GetFileInformationByHandle(
					IntPtr hFile, out BY_HANDLE_FILE_INFORMATION lpFileInformation);

		// functions
		public static UInt64 GetUniqFileId(string path)
		{
			try
			{
				BY_HANDLE_FILE_INFORMATION byHandleFileInfo = new BY_HANDLE_FILE_INFORMATION();
				FileInfo fInfo = new FileInfo(path);
				// Sharing read, write and delete lets the open succeed while others use the file;
				// the using block closes the handle right after the query.
				using (var stream = fInfo.Open(System.IO.FileMode.Open, System.IO.FileAccess.Read, 
					System.IO.FileShare.Read | System.IO.FileShare.Write | System.IO.FileShare.Delete))
				{
					GetFileInformationByHandle(stream.SafeFileHandle.DangerousGetHandle(), out byHandleFileInfo);
				}

				// High half shifted 32 bits plus low half: FileIndexHigh 1 and FileIndexLow 2 give
				// 4294967298.
				return ((UInt64)byHandleFileInfo.FileIndexHigh << 32) + byHandleFileInfo.FileIndexLow;
			}
			catch (Exception e)
			{
				Logger.Error(string.Format("GET UNIQ FILE ID ERROR - {0}", e.Message));
				return 0;
			}
		}
	}
}
