using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

/// <summary>
/// Runs of the game as the README starts it (the built program, commands on standard input), on fresh device and
/// server folders. Each launch is a new process, so a restart is a real one.
/// </summary>
public sealed class GameRun : IDisposable
{
	public readonly string root;
	public string device;
	public readonly string server;

	public GameRun()
	{
		root = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		device = Path.Combine(root, "device");
		server = Path.Combine(root, "server");
	}

	static string Program
	{
		get
		{
			// tests/bin/<configuration>/<framework>/ → src/bin/<configuration>/<framework>/Game.dll
			DirectoryInfo framework = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
			DirectoryInfo configuration = framework.Parent;
			string repo = configuration.Parent.Parent.Parent.FullName;
			return Path.Combine(repo, "src", "bin", configuration.Name, framework.Name, "Game.dll");
		}
	}

	/// <summary>Starts the program, feeds it the commands, and returns what it printed. A line "sleep SECONDS" is not
	/// sent: the clock runs that long before the next lines reach the game (which runs no frames meanwhile).</summary>
	public string Launch(params string[] commands)
	{
		var info = new ProcessStartInfo("dotnet", "\"" + Program + "\"")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			UseShellExecute = false,
			WorkingDirectory = root,
		};
		Directory.CreateDirectory(root);
		info.Environment["DEVICE_DATA"] = device;
		info.Environment["SERVER_DATA"] = server;
		using (Process p = Process.Start(info))
		{
			var error = p.StandardError.ReadToEndAsync();
			var output = p.StandardOutput.ReadToEndAsync();
			foreach (string c in commands)
			{
				if (c.StartsWith("sleep ")) { p.StandardInput.Flush(); System.Threading.Thread.Sleep(TimeSpan.FromSeconds(double.Parse(c.Substring(6)))); }
				else p.StandardInput.WriteLine(c);
			}
			p.StandardInput.Close();
			if (!p.WaitForExit(120000)) { p.Kill(true); throw new TimeoutException("the game did not end"); }
			return output.Result + error.Result;
		}
	}

	/// <summary>The screens a launch printed, in order.</summary>
	public static string[] Screens(string output) => output.Split("== screen").Skip(1).Select(s => "== screen" + s).ToArray();

	/// <summary>The exceptions and errors a launch logged.</summary>
	public static string[] Errors(string output) =>
		output.Split('\n').Where(l => l.StartsWith("Exception:") || l.StartsWith("Error:")).ToArray();

	public void Dispose()
	{
		try { Directory.Delete(root, true); } catch (IOException) { }
	}
}
