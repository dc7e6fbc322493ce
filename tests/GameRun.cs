using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One run of the game through the start's host, on fresh device and server folders.</summary>
public sealed class GameRun : IDisposable
{
	public readonly string root;
	public readonly List<string> log = new List<string>();
	public Host host;

	public GameRun(string server = null)
	{
		root = Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
		Device(Path.Combine(root, "device"));
		Environment.SetEnvironmentVariable("SERVER_DATA", server ?? Path.Combine(root, "server"));
		Debug.logged += OnLog;
		Restart();
	}

	/// <summary>Points the run at another device folder (another player on the same server).</summary>
	public void Device(string folder) => Environment.SetEnvironmentVariable("DEVICE_DATA", folder);

	/// <summary>Starts the program again on the same folders.</summary>
	public void Restart()
	{
		host = new Host(TextWriter.Null);
		host.Start();
	}

	void OnLog(string text, LogType type) { lock (log) log.Add(type + ": " + text); }

	public IEnumerable<string> Errors => log.Where(l => l.StartsWith("Exception") || l.StartsWith("Error"));

	public void Do(params string[] commands)
	{
		foreach (string c in commands) host.Execute(c);
	}

	public string Screen() => host.Screen();

	public void Dispose()
	{
		Debug.logged -= OnLog;
		Engine.Reset();
		try { Directory.Delete(root, true); } catch (IOException) { }
	}
}
