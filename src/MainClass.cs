using System;

using System.Diagnostics;

using System.IO;

using System.Runtime.InteropServices;



namespace updateroutine

{
	class MainClass
	{
		private const string message_string = "450ADECE-63A1-4266-89F2-798B510A0294";

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern uint RegisterWindowMessage(string lpString);

		[DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
		static extern IntPtr SendMessageTimeout(IntPtr hWnd, uint Msg, UIntPtr wParam, IntPtr lParam, SendMessageTimeoutFlags fuFlags, uint uTimeout, out UIntPtr lpdwResult);

		[Flags]
		private enum SendMessageTimeoutFlags : uint
		{
			SMTO_NORMAL = 0x0,
			SMTO_BLOCK = 0x1,
			SMTO_ABORTIFHUNG = 0x2,
			SMTO_NOTIMEOUTIFNOTHUNG = 0x8
		}

		// Main Entry-Point of this program:
		[STAThread]
		static void Main(string[] args)
		{	
			// args[0] must be the install folder; with no argument this throws before anything
			// runs.
			string executablePath = args[0];

			Console.WriteLine("Shutting down ActivePrint...");

			CloseOtherInstance();

			// Fixed wait giving the server time to exit and release its files before they are
			// replaced.
			System.Threading.Thread.Sleep(2500);
	
			Console.WriteLine("ActivePrint shutdown complete, updating ActivePrint system...");

			string sourcePath = Path.Combine(executablePath, "DownloadTemp");

			if (System.IO.Directory.Exists(sourcePath))
			{				
				// Only top-level files are moved; Directory.Delete with recursive true then
				// removes subfolders and any file that failed to move.
				MoveOverAndRemove(sourcePath, executablePath);
			}

			Console.WriteLine("Update complete, restarting ActivePrint...");



			System.Diagnostics.Process.Start(Path.Combine(executablePath, "activeprintserver.exe"));

			Console.WriteLine("Closing updater...");
		}

		static void CloseOtherInstance()
		{
			UIntPtr result;

			var HWND_BROADCAST = new IntPtr(0xffff);
			var wParam = new UIntPtr(1);



			// Close other instances of the program:
			var closeMessage = RegisterWindowMessage(message_string);
			var lParam = IntPtr.Zero;

			// The broadcast goes to every top-level window and waits up to 5000 ms per window,
			// skipping hung ones; the result is not checked, so a missed close only shows up as
			// locked files later.
			SendMessageTimeout(HWND_BROADCAST, closeMessage, wParam, lParam, SendMessageTimeoutFlags.SMTO_BLOCK | SendMessageTimeoutFlags.SMTO_ABORTIFHUNG, 5000, out result);
		}

		/// <summary>
		/// Moves a <paramref name="src_path"/> to a <paramref name="dest_path"/>. Overwrites everything in destination if paths are conflicting.
		/// </summary>
		/// <param name="src_path">The source path.</param>
		/// <param name="dest_path">The destination path.</param>
		static void MoveOverAndRemove(string src_path, string dest_path)
		{
			var files = Directory.GetFiles(src_path);

			for (int i = 0, count = files.Length; i < count; i++)
			{
				try
				{
					string sourceFile = Path.Combine(src_path, Path.GetFileName(files[i]));

					string destFile = Path.Combine(dest_path, Path.GetFileName(files[i]));

					// Replaces the old file in one step, so a move that fails leaves it in place.
					File.Move(sourceFile, destFile, true);
				}

				catch
				{
                    // We ignore the exception if the file
                    // is opened by some other process
				}
			}

			// Remove the src folder:
			Directory.Delete(src_path, true);
		}
    }
}
