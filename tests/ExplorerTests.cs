/*
 * Restarting the shell (热重启) against the explorer.exe stand-in that the build puts beside the
 * program. Every stand-in that a test starts is ended by its process id.
 */
using System.Diagnostics;

namespace ResScale.Tests;

public class ExplorerTests
{
	[Fact]
	public void RestartEndsTheShellAndStartsANewOne()
	{
		string path = Environment.GetEnvironmentVariable("PATH")!;
		// Putting the base directory first on PATH lets the form's restart resolve the
		// explorer.exe copied there before any system copy.
		Environment.SetEnvironmentVariable("PATH", AppContext.BaseDirectory + Path.PathSeparator + path);
		// Shells already running before the test are recorded, so the cleanup ends only those this
		// test caused to start.
		int[] before = Shells().Select(shell => shell.Id).ToArray();
		using Process first = Process.Start(Path.Combine(AppContext.BaseDirectory, "explorer.exe"));
		try
		{
			using FormDriver driver = new();
			driver.Click("buttonRestartExplorer");
			Assert.Equal("资源管理器已重启", driver.Status);
			Assert.True(first.HasExited);
			// The first shell must have exited, and Assert.Single fails unless exactly one
			// explorer process is left.
			int second = Assert.Single(Shells()).Id;

			driver.Click("buttonRestartExplorer");
			Assert.Equal("资源管理器已重启", driver.Status);
			// A second restart must replace that shell with a process that has a different id.
			Assert.NotEqual(second, Assert.Single(Shells()).Id);
		}
		finally
		{
			Environment.SetEnvironmentVariable("PATH", path);
			// Every explorer missing from the earlier list was started by this test, so each one
			// is killed.
			foreach (Process shell in Shells().Where(shell => !before.Contains(shell.Id)))
			{
				shell.Kill();
			}
		}
	}

	[Fact]
	public void RestartWithoutAShellToStartReportsWhy()
	{
		using FormDriver driver = new();
		string path = Environment.GetEnvironmentVariable("PATH")!;
		string folder = Environment.CurrentDirectory;
		// The driver's folder holds no explorer.exe, so with both PATH and the current directory
		// pointing at it the start cannot find the file.
		Environment.SetEnvironmentVariable("PATH", driver.Folder);
		Environment.CurrentDirectory = driver.Folder;
		try
		{
			driver.Click("buttonRestartExplorer");
		}
		finally
		{
			// PATH and the working directory are restored before the assertion, so a failing check
			// cannot leave them changed for other tests.
			Environment.SetEnvironmentVariable("PATH", path);
			Environment.CurrentDirectory = folder;
		}

		Assert.Equal("重启失败：Cannot find the specified file", driver.Status);
	}

	private static Process[] Shells() => Process.GetProcessesByName("explorer");
}
