/*
 * Turns the command-line arguments into a table of startup commands and their values once, in the
 * constructor; callers afterwards only query that table. A lone argument that does not start with
 * a dash is taken as a file to open. Otherwise known flags are matched and their values are read
 * from the argument that follows.
 */
using System;
using System.Collections.Generic;

using Galdetor.Data;

namespace Galdetor.Framework
{
	public class StartupHelper
	{	
	    //options
	    Dictionary<StartupCommand, object> commandOptions;
		
		/// <summary>
		/// Stored as the value of the Help command so the caller can print it.
		/// </summary>
		private string helpText = 
			"\nUsage for Galdetor.exe: \n" +
			"-h, --help                     Show this help message.\n" + 
			"-f, --file \"[path to file]\"  Save sample data to this file. \n" +
			"-p, --port [port name]         Specify a serial port. Possible values: \n" +
			"                               \"COMx\" where \"x\" is the serial port number. \n" + 
			"                                \"OCI700/LPB\" (a port reserved for Siemens boilers). \n" +
			"                               The default port will be used if this option is not used. \n" +
			"-b, --bin  \"[path to file]\"  Save the sample file in binairy format. \n";
		
		public Dictionary<StartupCommand, object> CommandOptions
		{
			get { return commandOptions; }
		}
		
		//ctor
		public StartupHelper(string[] arguments)
		{
			this.commandOptions = Parse(arguments);
		}
		
		public bool HasCommands()
		{
			return commandOptions.Count > 0;
		}
		
		public bool HasCommand(StartupCommand startupCommandType)
		{
			return commandOptions.ContainsKey(startupCommandType);
		}
		
		/// <summary>
		/// Returns null for a command that was not given on the command line.
		/// </summary>
		public object GetCommandValue(StartupCommand startupCommandType)
		{
			object value = null;
			
			if(commandOptions.ContainsKey(startupCommandType)) 
			{
				value = commandOptions[startupCommandType];
			}
			
			return value;
		}
		
		//parse the args
		private Dictionary<StartupCommand, object> Parse(string[] arguments)
		{
			//result var
			Dictionary<StartupCommand, object> commandOptions = new Dictionary<StartupCommand, object>();
			
			// Example: ["data.csv"] gives OpenFile = "data.csv", while ["-p", "COM3"] goes to the
			// loop. No arguments at all gives an empty table.
			if(arguments.Length == 1 && !arguments[0].StartsWith("-"))
			{
				string filePath = arguments[0];
				commandOptions.Add(StartupCommand.OpenFile, filePath);
			}
			else
			{
				// i tracks the position of the current argument so a flag's value can be read at i
				// + 1. The value argument is visited on the next pass but matches no flag and is
				// skipped.
				int i = 0;
								
				foreach (string argument in arguments)
				{
					if(argument == "-h" || argument == "--help")
					{
						// Add throws ArgumentException if the same option is given twice.
						commandOptions.Add(StartupCommand.Help, helpText);
					}
					else if(argument == "-f" || argument == "--file")
					{
						// Each of -f, -b and -p must be followed by its value; as the last
						// argument, the read at i + 1 is out of range.
						string filePath = arguments[i + 1];
						commandOptions.Add(StartupCommand.LogToFile, filePath);
					}
					else if(argument == "-b" || argument == "--bin")
					{
						string filePath = arguments[i + 1];
						commandOptions.Add(StartupCommand.LogToBin, filePath);
					}
					else if(argument == "-p" || argument == "--port")
					{
						string portName = arguments[i + 1];
						commandOptions.Add(StartupCommand.Port, portName);
					}
					
					i++;
				}
			}
			
			//finish
			return commandOptions;
		}
    }
}
