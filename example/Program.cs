/*
 * Feeds Game.Run every line of the script file named in args[0], or of standard input, and echoes
 * each non-blank line that does not start with #.
 */
using System;
using System.IO;

public static class Program
{
	public static void Main(string[] args)
	{
		TextReader script = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
		Game.Start();
		string line;
		while ((line = script.ReadLine()) != null)
		{
			if (line.Trim().Length > 0 && !line.StartsWith("#"))
			{
				Console.WriteLine("> " + line.Trim());
			}
			Game.Run(line);
		}
	}
}
