// The host: builds the scene, runs the game's frames and takes host commands from standard input,
// one a line (see Host.Execute), printing what the game logs.
using System;
using StandIn;
using UnityEngine;

namespace Example
{
	public static class Program
	{
		public static void Main()
		{
			Engine.Logged += (message, type) => Console.WriteLine(type == LogType.Log ? message : type + ": " + message);
			Scene.Build();
			Engine.Run(1f);
			Console.WriteLine("Version " + Globals.MAJOR_VERSION + "." + Globals.MINOR_VERSION + "." + Globals.SUB_VERSION
				+ "; block definitions: " + string.Join(", ", Globals.Instance.BlockMgr.Definitions.Keys));
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line.StartsWith("#")) continue;
				Console.WriteLine("> " + line);
				if (line == "quit") break;
				Console.Write(Host.Execute(line));
			}
		}
	}
}
