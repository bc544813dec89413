// Stand-in for the robot runtime library: the actions that a compiled job calls, each doing its work
// on this machine.
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using WinAutomation.Shared.Runtime.Variants;

namespace WinAutomation.Actions.Runtime
{
	public abstract class ActionRuntimeBase
	{
		/// <summary>The running job, through which the actions reach it.</summary>
		public static CompiledJob Job;
	}

	public class ActionException : Exception
	{
		public ActionException(int id, string message, Exception innerException = null) : base(message, innerException)
		{
			ID = id;
		}

		public int ID { get; private set; }
	}

	public class JobExecutionSuspendedException : Exception
	{
		public JobExecutionSuspendedException(RequestedJobExecutionStateEnum suspensionType)
		{
			SuspensionType = suspensionType;
		}

		public RequestedJobExecutionStateEnum SuspensionType { get; private set; }
	}

	public class DisplayActions : ActionRuntimeBase
	{
		public static void DisplaySelectFolderDialog(Variant title, Variant initialFolder, ref Variant selectedFolder, ref Variant buttonPressed, bool keepOnTop)
		{
			using (var dialog = new FolderBrowserDialog { Description = title.ToString(), SelectedPath = initialFolder.ToString() })
			{
				var result = dialog.ShowDialog();
				selectedFolder = new FolderVariant(dialog.SelectedPath);
				buttonPressed = new TextVariant(result.ToString());
			}
		}
	}

	public class Conditionals : ActionRuntimeBase
	{
		public enum CompareToVariantCondition { Equals, NotEqualsEncryptedOrNull }

		/// <summary>Compares the texts of the two values; a missing second value stands for empty text.</summary>
		public static bool If(Variant variant, Variant compareTo, CompareToVariantCondition condition, bool ignoreCase)
		{
			var equal = string.Equals(variant.ToString(), Convert.ToString(compareTo), ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
			return condition == CompareToVariantCondition.Equals ? equal : !equal;
		}

		/// <summary>The "Stop Robot" step: reports the job's end once, then requests the stop.</summary>
		public static void EndJob(NumericVariant exitCode, Variant message, bool isError)
		{
			CompiledJob.ExitCode = (int)exitCode.Value;
			Job.OnJobCompleted(isError ? -1 : 0, Convert.ToString(message), Job.CurrentFunction, Job.CurrentStep, null);
			CompiledJob.JobRequestedToStop = true;
		}
	}

	public class FileFolderActions : ActionRuntimeBase
	{
		/// <summary>The folder's files that match the filter, in the file system's order.</summary>
		public static void GetFilesInFolder2(Variant folder, Variant fileFilter, ref Variant files, bool includeSubfolders, string sortBy, bool sortDescending, string thenSortBy, bool thenSortDescending, string lastSortBy, bool lastSortDescending)
		{
			if (!Directory.Exists(folder.ToString()))
				throw new ActionException(1040501, "Directory '" + folder + "' doesn't exist");
			var list = new ListVariant<FileVariant>();
			list.Items.AddRange(Directory.GetFiles(folder.ToString(), fileFilter.ToString(), includeSubfolders ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly).Select(file => new FileVariant(file)));
			files = list;
		}
	}

	public class WinAutomationActions : ActionRuntimeBase
	{
		/// <summary>The path of the robot's own exe.</summary>
		public static void GetJobPath(ref Variant robotPath)
		{
			robotPath = new FileVariant(Job.JobPath);
		}
	}

	public class SystemActions : ActionRuntimeBase
	{
		/// <summary>Runs the command line as the command interpreter's /C would.</summary>
		public static void RunDOSCommand(Variant command, Variant parameters, ref Variant output, ref Variant errorOutput, ref Variant exitCode)
		{
			// A line that starts with a quote loses it and the last quote on the line.
			var line = (command + " " + parameters).Trim();
			var lastQuote = line.LastIndexOf('"');
			if (line.StartsWith("\"") && lastQuote > 0)
				line = line.Substring(1, lastQuote - 1) + line.Substring(lastQuote + 1);
			var words = Regex.Match(line.Trim(), "^(\"[^\"]*\"|\\S+)\\s*(.*)$", RegexOptions.Singleline);
			// The program's path is written with Windows' separators; this machine's own are used.
			var program = words.Groups[1].Value.Trim('"').Replace('\\', Path.DirectorySeparatorChar);
			try
			{
				using (var process = Process.Start(new ProcessStartInfo(program, words.Groups[2].Value) { UseShellExecute = false, CreateNoWindow = true, RedirectStandardOutput = true, RedirectStandardError = true }))
				{
					var error = process.StandardError.ReadToEndAsync();
					output = new TextVariant(process.StandardOutput.ReadToEnd());
					errorOutput = new TextVariant(error.Result);
					process.WaitForExit();
					exitCode = new NumericVariant { Value = process.ExitCode };
				}
			}
			catch (Win32Exception ex)
			{
				throw new ActionException(1100901, "Failed to run '" + program + "': " + ex.Message, ex);
			}
		}
	}
}
