/*
 * Starts a HostRunner from the command-line options, then passes it one input line at a time and
 * prints whatever each Run call returns. Non-blank lines that do not start with # are echoed with
 * a "> " prefix first. Exits with 2 on a bad option and 0 otherwise.
 */
using System;
using System.IO;

// Options, then one command a line from --script FILE or stdin, until quit, end of input or Application.Quit (README.md "Start").
static class Program
{
	static int Main(string[] args)
	{
		string data = null, server = null, runMode = null, resources = null, script = null, platform = null;
		bool debug = false, checkForUpdates = false;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--debug")
			{
				debug = true;
				continue;
			}
			if (args[i] == "--check-updates")
			{
				checkForUpdates = true;
				continue;
			}
			// Every other argument takes the next one as its value. A value-taking option given
			// last gets null and falls to default, so "--data" alone prints usage.
			string value = i + 1 < args.Length ? args[++i] : null;
			switch (value == null ? null : args[i - 1])
			{
				case "--data": data = value; break;
				case "--server": server = value; break;
				case "--run-mode": runMode = value; break;
				case "--resources": resources = value; break;
				case "--script": script = value; break;
				case "--platform": platform = value; break;
				default:
					Console.Error.WriteLine("usage: Host [--data DIR] [--server URL] [--run-mode MODE] [--debug] [--check-updates] [--platform NAME] [--resources DIR] [--script FILE] [< commands]");
					return 2;
			}
		}
		using HostRunner runner = new HostRunner(data, server, runMode, debug, resources, checkForUpdates, platform);
		runner.Start();
		using TextReader input = script != null ? File.OpenText(script) : Console.In;
		for (string line = input.ReadLine(); line != null && !runner.Done; line = input.ReadLine())
		{
			if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
			{
				Console.WriteLine("> " + line.Trim());
			}
			// Run still gets blank and # lines; only the echo skips them.
			Console.Write(runner.Run(line));
		}
		// Sent after the loop in both cases, whether input ran out or the runner reported Done.
		Console.Write(runner.Run("quit"));
		return 0;
	}
}
