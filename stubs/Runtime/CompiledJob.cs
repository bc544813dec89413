// Stand-in for the robot runtime library: the base of a compiled job, with its variables and the run
// state that the job and its actions share.
using System;
using System.Collections.Generic;
using System.IO;
using WinAutomation.Shared.Runtime;
using WinAutomation.Shared.Runtime.Variants;

namespace WinAutomation.Actions.Runtime
{
	public enum PlaybackSpeed { Fastest }

	public enum RequestedJobExecutionStateEnum { Stopped }

	public abstract class CompiledJob
	{
		public class JobStoppingEventArgs : EventArgs { }

		public static string PlatformVersion;
		public static string RawDate1;
		public static PlaybackSpeed _PlaybackSpeed;
		public static Dictionary<string, Action<bool>> JobFunctionsTable = new Dictionary<string, Action<bool>>();
		public static bool JobRequestedToStop;
		public static bool JobRequestedToPause;
		public static int ExitCode;
		public static List<string> CommandLineArguments;

		protected Dictionary<string, Variant> _Variables = new Dictionary<string, Variant>();
		protected string[] _PersistentVariableNames = new string[0];
		protected bool _EncryptPersistent;
		private Dictionary<string, Variant> _PersistentValues = new Dictionary<string, Variant>();

		public event Action<string, int, string, bool, bool> EnteringStep;
		public event Action<RunResult> JobCompleted;
		public event Action<string> DisplayNotification;
		public event Action<PlatformSettingsForRunningJobs, SettingsGroupEnum> RequestSettings;

		protected CompiledJob()
		{
			// Each job starts afresh, so that one process can run several jobs.
			JobRequestedToStop = false;
			JobRequestedToPause = false;
			ExitCode = 0;
		}

		public Dictionary<string, Variant> JobVariables { get { return _Variables; } }
		public string[] PersistentVariableNames { get { return _PersistentVariableNames; } }
		public bool EncryptPersistent { get { return _EncryptPersistent; } }
		public string CurrentFunction { get; private set; }
		public int CurrentStep { get; private set; }

		/// <summary>The robot's own exe: where the assembly that holds the job was loaded from, before any shadow copy.</summary>
		internal string JobPath { get { return new Uri(GetType().Assembly.CodeBase).LocalPath; } }

		public abstract void Execute();

		protected void OnEnteringStep(string functionName, int stepNumber, string actionName, bool isWaitAction, bool isActionRetry)
		{
			CurrentFunction = functionName;
			CurrentStep = stepNumber;
			EnteringStep?.Invoke(functionName, stepNumber, actionName, isWaitAction, isActionRetry);
		}

		public void OnJobStopping(JobStoppingEventArgs e)
		{
			JobRequestedToStop = true;
		}

		/// <summary>Reports the job's end: 0 succeeded, -3 failed to even start, any other failed while running.</summary>
		public void OnJobCompleted(int resultId, string message, string failedFunction, int failedAction, Exception exception)
		{
			var status = resultId == 0 ? RunStatus.Succeeded : resultId == -3 ? RunStatus.FailedToEvenStart : RunStatus.FailedWhileRunning;
			JobCompleted?.Invoke(new RunResult(status, message, failedFunction, failedAction, exception));
		}

		public void SetCurrentTriggerVariables(Dictionary<string, Variant> triggerVariables)
		{
			if (triggerVariables != null)
				foreach (var variable in triggerVariables)
					_Variables[variable.Key] = variable.Value;
		}

		/// <summary>Reads the persistent values that the host saved in the robot's .config file.</summary>
		public void LoadPersistentVariablesForCompiledJobs()
		{
			var file = Path.ChangeExtension(JobPath, ".config");
			if (File.Exists(file))
				_PersistentValues = SerializedVariablesCollection.ReadVariables(File.ReadAllText(file));
		}

		protected void UpdateVariablesWithPersistentValues()
		{
			foreach (var name in _PersistentVariableNames)
				if (_PersistentValues.ContainsKey(name))
					_Variables[name] = _PersistentValues[name];
		}
	}
}
