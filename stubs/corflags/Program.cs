// Stand-in for the SDK's corflags tool: "/32bit+ [/force] <file>" marks a .NET program as 32-bit
// required in its CLR header, read and written by Mono.Cecil.
using System;
using Mono.Cecil;

internal static class Program
{
	private static int Main(string[] args)
	{
		var file = args[args.Length - 1];
		try
		{
			using (var module = ModuleDefinition.ReadModule(file, new ReaderParameters { ReadWrite = true }))
			{
				if (Array.IndexOf(args, "/32bit+") >= 0)
					module.Attributes |= ModuleAttributes.Required32Bit;
				module.Write();
			}
			return 0;
		}
		catch (BadImageFormatException ex)
		{
			Console.Error.WriteLine("corflags: '" + file + "' is not a .NET program: " + ex.Message);
			return 1;
		}
	}
}
