using System;

/// <summary>The start: `dotnet run --project src` loads build index 0 and reads host commands from standard input.</summary>
public static class Program
{
	public static void Main(string[] args)
	{
		Host host = new Host();
		host.Start();
		string line;
		while ((line = Console.ReadLine()) != null)
			if (!host.Execute(line)) break;
		host.Quit();
	}
}
