using System;

using System.Diagnostics;

using System.IO;

using Xunit;

namespace updateroutine.Tests
{
	public class MainClassTests
	{
		// The server stand-in, copied from stubs/ into this output folder by the project file.
		static readonly string server = Directory.GetFiles(AppContext.BaseDirectory, "*.exe")[0];

		static string NewInstall()
		{
			var install = Directory.CreateTempSubdirectory().FullName;
			// The copy keeps its file name so the "started in" output checks can match it.
			File.Copy(server, Path.Combine(install, Path.GetFileName(server)));
			File.WriteAllText(Path.Combine(install, "old.txt"), "old");
			return install;
		}

		// Runs the built updater as the server does, with the install folder as its one argument.
		static (int, string) Run(string install)
		{
			// The working directory is the output folder so the relative dll path resolves.
			var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, WorkingDirectory = AppContext.BaseDirectory };
			info.ArgumentList.Add("updateroutine.dll");
			info.ArgumentList.Add(install);
			using var process = Process.Start(info);
			// Reading all output before waiting keeps a full pipe from stalling the child.
			var output = process.StandardOutput.ReadToEnd();
			process.WaitForExit();
			return (process.ExitCode, output);
		}

		[Fact]
		public void UpdateClosesServerMovesFilesAndRestarts()
		{
			var install = NewInstall();
			var temp = Path.Combine(install, "DownloadTemp");
			Directory.CreateDirectory(Path.Combine(install, "data"));
			Directory.CreateDirectory(Path.Combine(temp, "sub"));
			File.WriteAllText(Path.Combine(temp, "old.txt"), "new");
			File.WriteAllText(Path.Combine(temp, "added.txt"), "added");
			File.WriteAllText(Path.Combine(temp, "sub", "inner.txt"), "inner");
			// A file named data here collides with the existing data folder, which must survive.
			File.WriteAllText(Path.Combine(temp, "data"), "not a folder");

			var (code, output) = Run(install);

			Assert.Equal(0, code);
			// (?s) lets .* cross lines, so the message line must precede shutdown complete.
			Assert.Matches("(?s)message 450ADECE-63A1-4266-89F2-798B510A0294 [^\n]*window 0xFFFF.*shutdown complete", output);
			Assert.Equal("new", File.ReadAllText(Path.Combine(install, "old.txt")));
			Assert.True(File.Exists(Path.Combine(install, "added.txt")));
			Assert.True(Directory.Exists(Path.Combine(install, "data")));
			Assert.False(Directory.Exists(temp));
			Assert.Contains($"{Path.GetFileName(server)} started in {install}\n", output);
		}

		[Fact]
		public void WithoutDownloadTempNothingMovesAndServerRestarts()
		{
			var install = NewInstall();

			var (code, output) = Run(install);

			Assert.Equal(0, code);
			Assert.Equal("old", File.ReadAllText(Path.Combine(install, "old.txt")));
			Assert.Contains($"{Path.GetFileName(server)} started in {install}\n", output);
		}
	}
}
