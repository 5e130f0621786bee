using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows.Forms;

namespace Ixmebex.UsageCounters
{
	/// <summary>
	/// Reads "/appType:&lt;name&gt;" from the process arguments, or from a debug file when running
	/// under the Visual Studio host process.
	/// </summary>
	public class BasicCmdLineParser
	{
		public bool ParsedOK;

		public string ApplicationStartupType = string.Empty;

		public string[] EnvironmentCommandLineArgs = new string[] { };
		public string EnvironmentCommandLine = string.Empty;

		public string[] DebugCommandLineArgs = new string[] { };
		public string DebugCommandLine = string.Empty;

		public string[] ParserCommandLineArgs = new string[] { };
		public string ParserCommandLine = string.Empty;

		public BasicCmdLineParser()
		{
			ParsedOK = false;

			// Stays "Unknown" when no appType argument is present.
			ApplicationStartupType = "Unknown";

			// Need to get command line parameters
			var envCommandLineArgsList = new List<string>(Environment.GetCommandLineArgs());

			// First element contains the executable name so need to remove this
			envCommandLineArgsList.RemoveAt(0);

			// Joined form keeps a trailing space after each argument, including the last.
			EnvironmentCommandLineArgs = envCommandLineArgsList.ToArray();
			EnvironmentCommandLine = string.Empty;
			foreach (var cmdLineArg in EnvironmentCommandLineArgs)
			{
				EnvironmentCommandLine = EnvironmentCommandLine + cmdLineArg + " ";
			}

			// Now as a useful debug feature we can replace the command line parameters with entries
			// contained in the C:\AllDeNovoProcessesCmdLine.txt file when running under the debugger host
			try
			{
				var callingAssemblyLocation = AppDomain.CurrentDomain.FriendlyName;
				// Only the vshost debugging host reads the file; a normal run always uses the real
				// arguments.
				if (callingAssemblyLocation.EndsWith("vshost.exe"))
				{
					DebugCommandLineArgs = GetDebugCommandLineArgsFromFile(@"C:\AllDeNovoProcessesCmdLine.txt");

					DebugCommandLine = string.Empty;
					foreach (var cmdLineArg in DebugCommandLineArgs)
					{
						DebugCommandLine = DebugCommandLine + cmdLineArg + " ";
					}
				}
			}
			catch (Exception ex)
			{
				Trace.WriteLine("CmdLineParser Constructor Error obtaining Debug command line arguments\r\n" + ex.ToString());
			}

			// A non-empty debug file overrides the real command line entirely rather than merging
			// with it.
			if (DebugCommandLineArgs != null && DebugCommandLineArgs.Length > 0)
			{
				ParserCommandLineArgs = DebugCommandLineArgs;
				ParserCommandLine = DebugCommandLine;
			}
			else
			{
				ParserCommandLineArgs = EnvironmentCommandLineArgs;
				ParserCommandLine = EnvironmentCommandLine;
			}

			Console.WriteLine("Command Line Args Used:\n" + ParserCommandLine);

			Parse();

			// Need to trim the result as if spaces exist between parameter words the
			// Split method in Chomp returns a [words][spaces] container
			ApplicationStartupType = ApplicationStartupType.Trim();
		}

		private void Parse()
		{
			foreach (string sArg in ParserCommandLineArgs)
			{
				string sRestOfLine = sArg;
				string sOpcode = Chomp(ref sRestOfLine);
				// Each argument is split on , . ; : and / so "/appType:Foo" yields opcode
				// "appType" then "Foo"; the last matching argument wins.
				if (sOpcode.Equals("appType", StringComparison.CurrentCultureIgnoreCase))
				{
					// Chomp splits at most once more, so in "/appType:a.b" only "a" is kept.
					string sAppType = Chomp(ref sRestOfLine);
					ApplicationStartupType = sAppType;
				}
			}
			ParsedOK = true;
		}


		public string GetHelpString()
		{
			Assembly thisCurrentlyExecutingProgram = Assembly.GetCallingAssembly();
			string progName = Path.GetFileNameWithoutExtension(thisCurrentlyExecutingProgram.Location);

			return string.Format("{0}  [/appType:<applicationName>\n", progName);
		}

		public string FormatAllArgsAsCmdLine()
		{
			return string.Format("/appType:{0}", ApplicationStartupType);
		}


		/// <summary>
		/// Remove the first token from the string "sRestOfLine" and 'return' it as the 'result'. 
		/// If sRestOfLine is empty, return "" as the 'sToken' string.
		/// </summary>
		/// <param name="input">Line of input as a string</param>
		/// <returns>First token on the line</returns>
		private string Chomp(ref string input)
		{
			string sToken = "";

			char[] delimiterChars = { ',', '.', ';', ':', '/' };

			// RemoveEmptyEntries drops the empty token before a leading '/', and a count of 2
			// keeps everything after the first delimiter in one piece.
			string[] tokens = input.Split(delimiterChars, 2, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length == 2)
			{
				input = tokens[1];
			}
			else
			{
				input = "";
			}

			if (tokens.Length >= 1)
			{
				sToken = tokens[0];
			}

			return sToken;
		}

		/// <summary>
		/// Read the contents of the specified debugCommandLineArgsFile file and converts them into the name value pairs
		/// needed by the application WinMain or Main entry point. 
		/// </summary>
		/// <param name="debugCommandLineArgsFile">Complete filename Path, e.g. c:\DirectControlDebugArgs.dbg</param>
		/// <remarks>
		/// This allows the compiled code to be developed without having to alter the command line arguments
		/// and clients simply change the debugCommandLineArgsFile if the software is modified to meet client requirements.
		/// </remarks>
		private string[] GetDebugCommandLineArgsFromFile(string debugCommandLineArgsFile)
		{
			string[] formattedTokensFromFile = new string[] { };

			try
			{
				if (File.Exists(debugCommandLineArgsFile))
				{
					string separatedCommandLineStrings = string.Empty;

					FileStream fileStream = null;
					StreamReader streamReader = null;

					// Open file (should always exist)
					fileStream = new FileStream(debugCommandLineArgsFile, FileMode.Open, FileAccess.Read, FileShare.Read);

					if (fileStream != null)
					{
						// and read the contents into the buffer
						streamReader = new System.IO.StreamReader(fileStream);
					}

					if (fileStream != null && streamReader != null)
					{
						string sLine = null;
						while ((sLine = streamReader.ReadLine()) != null)
						{
							if (sLine.Length != 0)
							{
								// A space keeps a line's last token apart from the next line's first.
								separatedCommandLineStrings += sLine + " ";
							}
						}
					}

					if (streamReader != null) streamReader.Close();
					if (fileStream != null) fileStream.Close();


					// Need to strip End of Line crap before converting to a string array
					string formattedCommandLineString = separatedCommandLineStrings;
					formattedCommandLineString = formattedCommandLineString.Replace('\r', ' ');
					formattedCommandLineString = formattedCommandLineString.Replace('\n', ' ');
					formattedCommandLineString = formattedCommandLineString.Replace('\t', ' ');
					// Collapsing 4, then 3, then 2 spaces in sequence reduces runs of up to about
					// 12 spaces to one; longer runs leave empty tokens in the split.
					formattedCommandLineString = formattedCommandLineString.Replace("    ", " ");	// 4
					formattedCommandLineString = formattedCommandLineString.Replace("   ", " ");	// 3
					formattedCommandLineString = formattedCommandLineString.Replace("  ", " ");		// 2
					formattedCommandLineString = formattedCommandLineString.Trim();

					// Now form words / strings by splitting the command line
					formattedTokensFromFile = formattedCommandLineString.Split(new[] { ' ' });
				}
			}
			catch (Exception)
			{
			}

			// Returns an empty array when the file is missing or reading fails, which makes the
			// caller fall back to the real arguments.
			return formattedTokensFromFile;
		}

	}
}
