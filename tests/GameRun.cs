/*
 * Starts the host assembly under dotnet with a command script on stdin, captures stdout and
 * stderr, and parses the status blocks in the output so tests can look them up by block index and
 * name. A GameRun keeps its save folder across Run calls, so a later call continues on the records
 * an earlier one saved, while Output and Errors hold only the latest run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

// Plays the host program with a command script, in a process of its own so that every run starts
// from a clean game, with a save folder of its own.
public sealed class GameRun
{
	public readonly string DataPath;
	public string Output = "", Errors = "";

	public GameRun(string dataPath = null)
	{
		DataPath = dataPath ?? Directory.CreateTempSubdirectory("garden-").FullName;
	}

	public static GameRun Play(string commands, string scene = null) => new GameRun().Run(commands, scene);

	public GameRun Run(string commands, string scene = null)
	{
		string dll = typeof(Tree_SC).Assembly.Location;
		var info = new ProcessStartInfo("dotnet")
		{
			RedirectStandardInput = true,
			RedirectStandardOutput = true,
			RedirectStandardError = true,
			WorkingDirectory = Path.GetDirectoryName(dll)
		};
		info.ArgumentList.Add(dll);
		if (scene != null) { info.ArgumentList.Add("--scene"); info.ArgumentList.Add(scene); }
		info.Environment["PERSISTENT_DATA_PATH"] = DataPath;
		using var process = Process.Start(info);
		// Stderr is read asynchronously while stdin is written and stdout is read to its end;
		// reading the two pipes one after the other could block if the host filled the stderr
		// pipe.
		var errors = process.StandardError.ReadToEndAsync();
		// Each semicolon becomes a newline, giving one command per line; closing stdin ends the
		// script.
		process.StandardInput.Write(commands.Replace(";", "\n"));
		process.StandardInput.Close();
		Output = process.StandardOutput.ReadToEnd();
		Errors = errors.Result;
		if (!process.WaitForExit(120000)) process.Kill();
		return this;
	}

	// The blocks written by each `status` command, in order: name -> values.
	public List<Dictionary<string, List<string>>> Statuses
	{
		get
		{
			var all = new List<Dictionary<string, List<string>>>();
			Dictionary<string, List<string>> block = null;
			// A block starts at each "Tree_SM: " line and gathers the following "name: value"
			// lines until a line without ": " ends it; lines before the first block are dropped,
			// and transition lines such as "Tree_SM: A -> B" are skipped without starting or
			// ending a block.
			foreach (string line in Output.Split('\n'))
			{
				int colon = line.IndexOf(": ");
				if (colon < 0) { block = null; continue; }
				string name = line.Substring(0, colon), value = line.Substring(colon + 2).TrimEnd('\r');
				if (value.Contains(" -> ")) continue;
				if (name == "Tree_SM")
				{
					block = new Dictionary<string, List<string>>();
					all.Add(block);
				}
				if (block == null) continue;
				if (!block.TryGetValue(name, out var values)) block[name] = values = new List<string>();
				values.Add(value);
			}
			return all;
		}
	}

	public Dictionary<string, List<string>> Status(int index = -1)
	{
		var all = Statuses;
		// Negative indexes count from the end, so -1 is the last block.
		return all[index < 0 ? all.Count + index : index];
	}

	public string Get(string name, int index = -1) => Status(index).TryGetValue(name, out var v) ? v[0] : null;
	public float Number(string name, int index = -1) => float.Parse(Get(name, index), System.Globalization.CultureInfo.InvariantCulture);
	public List<string> All(string name, int index = -1) => Status(index).TryGetValue(name, out var v) ? v : new List<string>();
	public bool Shows(string gui, int index = -1) => All("gui", index).Any(g => g.TrimEnd('*') == gui);
	/// <summary>
	/// A sprite matches by its whole name or by the part after a '/', so "Count" finds
	/// "Achievements/Count"; the result is the text after the first ": " of the first match, or
	/// null.
	/// </summary>
	public string Text(string sprite, int index = -1) => All("text", index).Where(t => t.StartsWith(sprite + ": ") || t.Contains("/" + sprite + ": ")).Select(t => t.Substring(t.IndexOf(": ") + 2)).FirstOrDefault();
}
