/*
 * Runs an automation job that asks the user for a folder, lists the .exe files in it, and runs
 * corflags.exe from the job's own directory with /32bit+ /force on each file. The job stops at the
 * first command that the error-output check flags. Program loads embedded assemblies, installs a
 * name-based resolver and starts a hidden WinForms host form. On load, the form creates MyJob,
 * wires its events, and optionally starts a progress/stop notifier on its own UI thread. It then
 * runs MyJob.Execute on a separate STA thread. Job completion flows back through Job_JobCompleted,
 * which sets the process exit code and decides when the application exits.
 */
using System;
using System.Collections.Generic;
#region Imports
#endregion
namespace WinAutomation.Actions.Runtime
{
	public class MyJob : CompiledJob
	{
		static MyJob()
		{
			// The static constructor runs once, before the first MyJob is created, so the platform
			// version is set before Load constructs the job.
			CompiledJob.PlatformVersion = "6.0.0.4139";
		}

		/// <summary>
		/// Registers every variable that Execute reads or writes by key, so the keys here must
		/// match the strings used in the steps. Execute calls this before registering and running
		/// the Main delegate.
		/// </summary>
		public void InitializeVariables()
		{
			// No variable names are listed as persistent, so the .config save in Job_JobCompleted
			// is skipped when it checks this list's length.
			_PersistentVariableNames = new string[0];
			_EncryptPersistent = true;
			_Variables.Add("selectedfolder", new WinAutomation.Shared.Runtime.Variants.FolderVariant());
			_Variables.Add("buttonpressed", new WinAutomation.Shared.Runtime.Variants.TextVariant());
			_Variables.Add("files", new WinAutomation.Shared.Runtime.Variants.ListVariant<WinAutomation.Shared.Runtime.Variants.FileVariant>());
			_Variables.Add("currentitem", new WinAutomation.Shared.Runtime.Variants.FileVariant());
			_Variables.Add("robotpath", new WinAutomation.Shared.Runtime.Variants.FileVariant());
			_Variables.Add("commandoutput", new WinAutomation.Shared.Runtime.Variants.TextVariant());
			_Variables.Add("commanderroroutput", new WinAutomation.Shared.Runtime.Variants.TextVariant());
			_Variables.Add("commandexitcode", new WinAutomation.Shared.Runtime.Variants.NumericVariant());
			UpdateVariablesWithPersistentValues();
		}

		/// <summary>
		/// Runs the job on the job thread. It registers the Main delegate, invokes it, and turns
		/// any failure into a result id, message, failing function and step. A Stopped suspension,
		/// or an ActionException raised while a stop is requested, returns early without raising
		/// OnJobStopping or OnJobCompleted. Every other outcome, including normal completion with
		/// id 0, ends by raising both events.
		/// </summary>
		public override void Execute()
		{
			#region Declarations
			int tries = 0;
			bool verdictOfConditional = false;
			#endregion

			string nameOfFunctionUnderExecution = null;
			int currentActionOfJobFunction = 0;
			string failedFunctionName = null;
			int failedActionOfJobFunction = -1;
			// Stays 0 on success. It becomes the ActionException ID, or -1/-3 for other
			// exceptions.
			int finalActionResultId = 0;
			string finalActionResultMessage = string.Empty;
			Exception finalActionResultException = null;
			try {

				CompiledJob._PlaybackSpeed = PlaybackSpeed.Fastest;
				ActionRuntimeBase.Job = this;
				InitializeVariables();
			
				// The delegate is stored in the shared JobFunctionsTable under "Main" and invoked
				// after the try block's setup. The invokedThroughJumpstart flag is not read inside
				// it.
				CompiledJob.JobFunctionsTable["Main"] = delegate(bool invokedThroughJumpstart) {

					// tries is reset to 0 before every step, so the retry flag passed to
					// OnEnteringStep is always false in this job.
					tries = 0;
					do
					{
						// The assignments inside the call keep the function name and step number
						// current, so the outer catch blocks can report where a failure happened.
						OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 1, "Display Select Folder Dialog", false, tries > 0);
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						// The dialog step sits in a do/while that repeats it while a pause is
						// requested. A stop request is checked before, during error handling, and
						// after the step.
						try {
							{
								var argTitle = new WinAutomation.Shared.Runtime.Variants.TextVariant ("Specify Installation Folder of WinAutomation (or the folder with the .exe robots you want to force 32bit mode on)");
								var argInitialFolder = new WinAutomation.Shared.Runtime.Variants.TextVariant (@"C:\Program Files\WinAutomation");
								var argSelectedFolder = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(_Variables["selectedfolder"]);
								var argButtonPressed = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(_Variables["buttonpressed"]);
								// Opens a folder picker that starts at the given folder. The
								// chosen folder and the pressed button come back through the ref
								// arguments and are copied into the shared variables.
								WinAutomation.Actions.Runtime.DisplayActions.DisplaySelectFolderDialog(argTitle, argInitialFolder, ref argSelectedFolder, ref argButtonPressed, true);
								_Variables["selectedfolder"] = argSelectedFolder;
								_Variables["buttonpressed"] = argButtonPressed;
							}
						} catch (JobExecutionSuspendedException) {
						} catch (ActionException actionEx) {
							// Only the two listed IDs are rethrown to the outer handler. Any other
							// ActionException from the dialog is swallowed and the job continues.
							if (CompiledJob.JobRequestedToStop)
								throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
							else if (actionEx.ID == 1110401)
								throw;
							else if (actionEx.ID == 1110402)
								throw;
						}
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					} while (CompiledJob.JobRequestedToPause);
					
					tries = 0;
					OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 2, "If", false, tries > 0);
					if (CompiledJob.JobRequestedToStop)
						throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					try {
						{
							// A pressed Cancel sets the verdict true, which leads into the Stop
							// Robot branch below.
							var argCompareToVariant = _Variables["buttonpressed"];
							var argCondVariant = new WinAutomation.Shared.Runtime.Variants.TextVariant ("Cancel");
							// The button text is compared exactly with "Cancel".
							verdictOfConditional = WinAutomation.Actions.Runtime.Conditionals.If(argCompareToVariant, argCondVariant, WinAutomation.Actions.Runtime.Conditionals.CompareToVariantCondition.Equals, false);
						}
					} catch (JobExecutionSuspendedException) {
					}
					if (CompiledJob.JobRequestedToStop)
						throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					// When the dialog was cancelled, the job ends here with exit code 0 and no
					// message, before any files are listed.
					if (verdictOfConditional)
					{
						tries = 0;
						OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 3, "Stop Robot", false, tries > 0);
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						try {
							{
								// Exit code 0 with a null message, so cancelling the folder choice
								// ends the run as a normal finish.
								var argExitCodeVariant = WinAutomation.Shared.Runtime.Variants.NumericVariant.FromText("0", true);
								WinAutomation.Shared.Runtime.Variants.Variant argExitCodeMessage = null;
								WinAutomation.Actions.Runtime.Conditionals.EndJob(argExitCodeVariant, argExitCodeMessage, false);
							}
						} catch (JobExecutionSuspendedException) {
						}
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						tries = 0;
						OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 4, "End If", false, tries > 0);
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					}
					
					tries = 0;
					OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 5, "Get Files in Folder", false, tries > 0);
					if (CompiledJob.JobRequestedToStop)
						throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					try {
						{
							var argPath = _Variables["selectedfolder"];
							var argFilter = new WinAutomation.Shared.Runtime.Variants.TextVariant ("*.exe");
							var argList = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(_Variables["files"]);
							// Lists only files matching *.exe in the chosen folder, with all three
							// sort slots set to "No Sort". The list is stored back into "files"
							// for the loop.
							WinAutomation.Actions.Runtime.FileFolderActions.GetFilesInFolder2(argPath, argFilter, ref argList, false, "No Sort", false, "No Sort", false, "No Sort", false);
							_Variables["files"] = argList;
						}
					} catch (JobExecutionSuspendedException) {
					} catch (ActionException actionEx) {
						// As with the dialog, only the two listed IDs abort the job. Other
						// ActionExceptions here leave "files" as it was and continue.
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						else if (actionEx.ID == 1040501)
							throw;
						else if (actionEx.ID == 1040502)
							throw;
					}
					if (CompiledJob.JobRequestedToStop)
						throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					
					tries = 0;
					OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 6, "Get Robot's Path", false, tries > 0);
					if (CompiledJob.JobRequestedToStop)
						throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					try {
						{
							var argDirectory = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(_Variables["robotpath"]);
							// Stores the running job's path. The loop reads its Directory property
							// to locate corflags.exe next to the job.
							WinAutomation.Actions.Runtime.WinAutomationActions.GetJobPath(ref argDirectory);
							_Variables["robotpath"] = argDirectory;
						}
					} catch (JobExecutionSuspendedException) {
					}
					if (CompiledJob.JobRequestedToStop)
						throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					
					tries = 0;
					OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 7, "For Each", false, tries > 0);
					if (CompiledJob.JobRequestedToStop)
						throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					// The list is read once here. Reassigning "files" inside the loop would not
					// change what is enumerated.
					var enumerableOfForEach1 = _Variables["files"];
					foreach (object o in enumerableOfForEach1)
					{
						// Each list element is wrapped in a new variant and stored as
						// "currentitem" for the command text below.
						_Variables["currentitem"] = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(o);
						
						tries = 0;
						OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 8, "Run DOS Command", false, tries > 0);
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						try {
							{
								// The whole command line is built into the file-name argument and
								// the parameters are left empty. For a Directory of C:\Bots and an
								// item whose text is C:\Apps\a.exe, the text is "
								// "C:\Bots\corflags.exe" /32bit+ /force "C:\Apps\a.exe" ", because
								// each "" inside the verbatim strings yields one quote.
								var argFileName = (new WinAutomation.Shared.Runtime.Variants.TextVariant ("") + new WinAutomation.Shared.Runtime.Variants.TextVariant (@""" """) + _Variables["robotpath"].GetProperty("Directory") + new WinAutomation.Shared.Runtime.Variants.TextVariant (@"\corflags.exe"" /32bit+ /force """) + _Variables["currentitem"] + new WinAutomation.Shared.Runtime.Variants.TextVariant (@""" """));
								var argParameters = new WinAutomation.Shared.Runtime.Variants.TextVariant ("");
								var argOutput = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(_Variables["commandoutput"]);
								var argErrorOutput = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(_Variables["commanderroroutput"]);
								var argExitCode = WinAutomation.Shared.Runtime.Variants.Variant.CreateVariant(_Variables["commandexitcode"]);
								// The command's standard output, error output and exit code come
								// back through the ref arguments and overwrite the previous file's
								// values.
								WinAutomation.Actions.Runtime.SystemActions.RunDOSCommand(argFileName, argParameters, ref argOutput, ref argErrorOutput, ref argExitCode);
								_Variables["commandoutput"] = argOutput;
								_Variables["commanderroroutput"] = argErrorOutput;
								_Variables["commandexitcode"] = argExitCode;
							}
						} catch (JobExecutionSuspendedException) {
						} catch (ActionException actionEx) {
							// Only ID 1100901 is rethrown. Other ActionExceptions from the command
							// leave the three output variables holding the previous file's values
							// before the check below.
							if (CompiledJob.JobRequestedToStop)
								throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
							else if (actionEx.ID == 1100901)
								throw;
						}
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						
						tries = 0;
						OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 9, "If", false, tries > 0);
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						try {
							{
								var argCompareToVariant = _Variables["commanderroroutput"];
								WinAutomation.Shared.Runtime.Variants.Variant argEncValue = null;
								// Compares the captured error output with a null value using the
								// NotEqualsEncryptedOrNull condition. A true verdict sends the
								// loop into the Stop Robot branch.
								verdictOfConditional = WinAutomation.Actions.Runtime.Conditionals.If(argCompareToVariant, argEncValue, WinAutomation.Actions.Runtime.Conditionals.CompareToVariantCondition.NotEqualsEncryptedOrNull, false);
							}
						} catch (JobExecutionSuspendedException) {
						}
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						if (verdictOfConditional)
						{
							tries = 0;
							OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 11, "Stop Robot", false, tries > 0);
							if (CompiledJob.JobRequestedToStop)
								throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
							try {
								{
									
									// Ends the job with exit code 1, so later files in the list
									// are not processed.
									var argExitCodeVariant = WinAutomation.Shared.Runtime.Variants.NumericVariant.FromText("1", true);
									// Packs all three command results into the stop message. For
									// example, exit code 2, error "x" and output "y" give
									// "CommandExitCode=2 --- CommandErrorOutput = 'x'   ---
									// CommandOutput = 'y'".
									var argExitCodeMessage = (new WinAutomation.Shared.Runtime.Variants.TextVariant ("") + new WinAutomation.Shared.Runtime.Variants.TextVariant ("CommandExitCode=") + _Variables["commandexitcode"] + new WinAutomation.Shared.Runtime.Variants.TextVariant (" --- CommandErrorOutput = '") + _Variables["commanderroroutput"] + new WinAutomation.Shared.Runtime.Variants.TextVariant ("'") + new WinAutomation.Shared.Runtime.Variants.TextVariant ("   --- CommandOutput = '") + _Variables["commandoutput"] + new WinAutomation.Shared.Runtime.Variants.TextVariant ("'"));
									WinAutomation.Actions.Runtime.Conditionals.EndJob(argExitCodeVariant, argExitCodeMessage, true);
								}
							} catch (JobExecutionSuspendedException) {
							}
							if (CompiledJob.JobRequestedToStop)
								throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
							tries = 0;
							OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 12, "End If", false, tries > 0);
							if (CompiledJob.JobRequestedToStop)
								throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
						}
						
						tries = 0;
						OnEnteringStep(nameOfFunctionUnderExecution = "Main", currentActionOfJobFunction = 13, "End Loop", false, tries > 0);
						if (CompiledJob.JobRequestedToStop)
							throw new JobExecutionSuspendedException(RequestedJobExecutionStateEnum.Stopped);
					}

				}; //job-function end					
				// Runs Main synchronously on the job thread. Everything raised inside it lands in
				// the catch blocks below.
				CompiledJob.JobFunctionsTable["Main"].Invoke(false);

			} catch ( JobExecutionSuspendedException jobExecutionSuspendedException ) {
				// Only Stopped suspensions are expected this far out. Any other suspension type is
				// wrapped and rethrown, and OnJobCompleted is not reached.
				if (jobExecutionSuspendedException.SuspensionType != RequestedJobExecutionStateEnum.Stopped) {
					throw new ApplicationException("Internal Error: Caught a JobExecutionSuspendedException of type other than 'Stopped' at the global try-catch block (How did this happen?)", jobExecutionSuspendedException);
				} else {
					return;
				}
			} catch ( ActionException ae ) {
				// A failing action during a requested stop is treated as part of the stop and ends
				// silently.
				if (CompiledJob.JobRequestedToStop)
					return;
				else {
					finalActionResultId = ae.ID;

					// save the function's name and line number where the error occurred
					failedFunctionName = nameOfFunctionUnderExecution;
					failedActionOfJobFunction = currentActionOfJobFunction;
					finalActionResultMessage = ae.Message;
					finalActionResultException = ae.InnerException;
				}
			} catch ( Exception e ) {
				// -3 marks a failure before any step was entered, because the step name is still
				// null. -1 marks a failure inside a step.
				finalActionResultId = nameOfFunctionUnderExecution != null ? -1 : -3;
							
				// save the function's name and line number where the error occurred
				failedFunctionName = nameOfFunctionUnderExecution;
				failedActionOfJobFunction = currentActionOfJobFunction;
				finalActionResultMessage = e.Message;
				finalActionResultException = e;
			}

			OnJobStopping(new JobStoppingEventArgs());
			OnJobCompleted(finalActionResultId, finalActionResultMessage, failedFunctionName, failedActionOfJobFunction, finalActionResultException);
		}
	}

	internal static class Program
	{

		/// <summary>
		/// Order matters here. The resolver only hands back assemblies that are already loaded, so
		/// the embedded ones are loaded first.
		/// </summary>
		[STAThread]
		private static void Main(string[] args)
		{
			#region Load assemblies from imported resources (whitin a nested try)
			LoadAssembliesFromResources();
			#endregion

			#region Subscribe to Resolve event of AppDomain to load assemblies from imported resources
			System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
			#endregion

			System.Windows.Forms.Application.EnableVisualStyles();
			System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);

			// The host form runs the UI message loop on this thread. The job itself runs on the
			// thread the form starts in its Load handler.
			System.Windows.Forms.Application.Run(new WinAutomation.Actions.Runtime.FormContainerOfExeJob(args));

		}

		private static System.Reflection.Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
		{

			foreach (var loadedAssembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (args.Name.Split(',')[0] == loadedAssembly.GetName().Name)
				{
					return loadedAssembly;
				}
			}

			// the assembly was not found among the loaded ones
			return null;

		}

		/// <summary>
		/// Treats every manifest resource as a possible assembly image and loads it from a byte
		/// buffer. Resources that are not assemblies raise BadImageFormatException, which is
		/// ignored so the remaining resources still load.
		/// </summary>
		private static void LoadAssembliesFromResources()
		{

			foreach (var resname in System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames())
			{
				try
				{
					using (var resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resname))
					{
						// The buffer is sized from the stream length and filled with a single Read
						// call starting at position 0.
						resourceStream.Position = 0;
						var buf = new byte[resourceStream.Length];
						resourceStream.Read(buf, 0, buf.Length);
						System.Reflection.Assembly.Load(buf);
					}
				}
				catch (BadImageFormatException) { }
			}

		}
	}

	/// <summary>
	/// Hidden host window for the job. It owns the job thread, the optional notifier running on its
	/// own UI thread, and the exit logic that ties the two together.
	/// </summary>
	public class FormContainerOfExeJob : System.Windows.Forms.Form
	{

		private MyJob myJob = null;

		private string[] _CommandLineArguments;
		private System.Threading.Thread _JobThread;
		/// <summary>
		/// The last function name and step number reported while the notifier is open. They are
		/// used to describe where a user cancellation happened.
		/// </summary>
		private string _CurrentFunction;
		private int _CurrentStepNumber;

		protected override bool ShowWithoutActivation
		{
			get
			{
				// Lets the host form appear without taking focus from the user's active window.
				return true;
			}
		}

		public FormContainerOfExeJob(string[] args)
		{

			// The form is disabled and, in Load, moved off-screen, so it acts only as a
			// message-loop owner.
			this.Enabled = false;
			_CommandLineArguments = args;
			this.Load += FormContainerOfExeJob_Load;
			_CurrentFunction = "Main";
			_CurrentStepNumber = 1;

			try
			{
				this.Icon = System.Drawing.Icon.ExtractAssociatedIcon(System.Reflection.Assembly.GetExecutingAssembly().Location);
			}
			catch
			{
			}
			try
			{
				this.Text = System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location);
			}
			catch
			{
			}

			this.ShowInTaskbar = true;

		}

		private WinAutomation.Shared.Runtime.FormNotifier _FormNotifier;

		#region Job waiting stuff
			/// <summary>
			/// Guards _IsNotifierOpen, which the notifier thread, the job thread and the form
			/// thread all touch.
			/// </summary>
			private object _SyncObject = new object();
		
			private bool _IsNotifierOpen;
			private bool IsNotifierOpen
			{
				get
				{
					lock (_SyncObject)
					{
						return _IsNotifierOpen;
					}
				}
				set
				{
					lock (_SyncObject)
					{
						_IsNotifierOpen = value;
					}
				}
			}
			
			/// <summary>
			/// Cleared at the start of Job_JobCompleted. Notifier_Closed uses it to decide whether
			/// closing the notifier should also end the process.
			/// </summary>
			private bool _JobIsRunning = true;
		#endregion
		
		/// <summary>
		/// Sets the process exit code from the run result, saves persistent variables, and then
		/// exits. The exit is immediate, or deferred until the notifier closes when it is open.
		/// Calls from another thread are re-run on the notifier's thread through Invoke, after
		/// _JobIsRunning has already been cleared.
		/// </summary>
		private void Job_JobCompleted(WinAutomation.Shared.Runtime.RunResult runResult)
		{
			_JobIsRunning = false;
			
			if (_FormNotifier.InvokeRequired)
			{
				_FormNotifier.Invoke(new Job_JobCompletedDelegate(Job_JobCompleted), runResult);
				return;
			}

			System.Environment.ExitCode = CompiledJob.ExitCode;
			// A start failure shows a message box only for an interactive, non-SYSTEM user. It
			// then returns before saving variables and before calling Application.Exit.
			if (runResult.RunStatus == WinAutomation.Shared.Runtime.RunStatus.FailedToEvenStart)
			{
				if (!System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem && System.Environment.UserInteractive)
				{
					// display a GUI error in the user's desktop
					try
					{
						System.Windows.Forms.MessageBox.Show("Robot failed to start due to an internal error.", "'" + System.IO.Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location) + "' failed to start", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					}
					catch (System.InvalidOperationException)
					{
					}
				}
				// exit with value 'int.MinValue' when the robot failed to start
				System.Environment.ExitCode = int.MinValue;
				return;
			}
			else if (runResult.RunStatus == WinAutomation.Shared.Runtime.RunStatus.FailedWhileRunning)
			{
				if (!System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem && System.Environment.UserInteractive)
				{
					// display a GUI error in the user's desktop
					try
					{
						System.Windows.Forms.MessageBox.Show("Error in action " + runResult.FailedAction + ": " + runResult.ErrorMessage, "'" + System.IO.Path.GetFileName(System.Reflection.Assembly.GetEntryAssembly().Location) + "' failed to complete", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
					}
					catch (System.InvalidOperationException)
					{
					}
				}
				// A runtime failure with a job exit code of 0 is forced to 1. A nonzero job exit
				// code is kept.
				if (CompiledJob.ExitCode == 0)
				{
					// if the job got runtime errors exit always with a nonzero value
					System.Environment.ExitCode = 1;
				}
			}

			if (myJob.PersistentVariableNames.Length > 0)
			{
				var persistentValuesToSave = new WinAutomation.Shared.Runtime.SerializedVariablesCollection(myJob.JobVariables, myJob.EncryptPersistent, myJob.PersistentVariableNames);
				// Writes to a file named after the executable with a .config extension, in the
				// executable's own folder.
				System.IO.File.WriteAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location), System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location) + ".config"), persistentValuesToSave.CollectionInXml);
			}

			if (IsNotifierOpen)
			{
				// With the notifier open, the process exits only after the user closes it, so the
				// final status stays visible.
				_FormNotifier.NotifierClosed += (object sender, WinAutomation.Shared.Runtime.FormNotifier.NotifierClosedEventArgs notifierClosedEventArgs) => System.Windows.Forms.Application.Exit();
				_FormNotifier.NotifyJobCompleted(runResult.RunStatus, runResult.FailedFunction, runResult.FailedAction, runResult.ErrorMessage);
			}
			else
			{
				System.Windows.Forms.Application.Exit();
			}

		}

		private delegate void Job_JobCompletedDelegate(WinAutomation.Shared.Runtime.RunResult runResult);

		/// <summary>
		/// Ignored when no notifier is shown. Otherwise the message is marshalled to the notifier
		/// thread and the window is re-pinned to the bottom-right corner.
		/// </summary>
		private void Job_DisplayNotification(string message)
		{

			if (!IsNotifierOpen)
				return;

			if (_FormNotifier.InvokeRequired)
			{
				_FormNotifier.Invoke(new Job_DisplayNotificationDelegate(Job_DisplayNotification), message);
				return;
			}

			_FormNotifier.NotifyJobMessage(message);
			_FormNotifier.PlaceInBottomRightCorner();

		}

		private delegate void Job_DisplayNotificationDelegate(string message);

		/// <summary>
		/// Handles the notifier's stop button. When the job thread is running, waiting or
		/// suspended, the job's completion and step events are unhooked so the aborted thread
		/// cannot report again. The thread is then aborted and a CanceledByUser result is reported
		/// with the last recorded function and step.
		/// </summary>
		private void Notifier_StopInstance(object sender, WinAutomation.Shared.Runtime.FormNotifier.StopInstanceEventArgs e)
		{

			// notify the job that it should stop
			if (_JobThread != null)
			{

				// Each ThreadState value is compared for equality, and the results are combined
				// with a non-short-circuit OR.
				if (_JobThread.ThreadState == System.Threading.ThreadState.Running | _JobThread.ThreadState == System.Threading.ThreadState.WaitSleepJoin | _JobThread.ThreadState == System.Threading.ThreadState.Suspended | _JobThread.ThreadState == System.Threading.ThreadState.SuspendRequested)
				{

					myJob.JobCompleted -= Job_JobCompleted;
					myJob.EnteringStep -= Job_EnteringStep;
					myJob.OnJobStopping(new CompiledJob.JobStoppingEventArgs());
					_JobThread.Abort();
					Job_JobCompleted(new WinAutomation.Shared.Runtime.RunResult(WinAutomation.Shared.Runtime.RunStatus.CanceledByUser, string.Empty, _CurrentFunction, _CurrentStepNumber, null));

				}

			}

		}

		private void Notifier_Closed(object sender, WinAutomation.Shared.Runtime.FormNotifier.NotifierClosedEventArgs notifierClosedEventArgs)
		{

			// Closing the notifier alone does not exit while the job is still running.
			IsNotifierOpen = false;

			if (!_JobIsRunning)
			{
				// this means that the notifier was closed and the job has stopeed, therefore we must terminate the process
				System.Windows.Forms.Application.Exit();
			}

		}

		/// <summary>
		/// Only subscribed when the notifier is shown. It records the current step for cancellation
		/// reports before passing it to the notifier.
		/// </summary>
		private void Job_EnteringStep(string functionName, int stepNumber, string actionName, bool isWaitAction, bool isActionRetry)
		{
			if (!IsNotifierOpen)
				return;

			_CurrentFunction = functionName;
			_CurrentStepNumber = stepNumber;
			_FormNotifier.LazyNotifyJobEnteringStep(functionName, stepNumber, actionName, isWaitAction);

		}
		private delegate void Job_EnteringStepDelegate(string functionName, int stepNumber, string actionName, bool isWaitAction, bool isActionRetry);
		private void Job_RequestSettings(WinAutomation.Shared.Runtime.PlatformSettingsForRunningJobs eventArgs, WinAutomation.Shared.Runtime.SettingsGroupEnum settingsGroup)
		{
			
		}

		private void FormContainerOfExeJob_Load(object sender, EventArgs e)
		{
			
			// Places the host form off-screen so the user never sees it.
			Location = new System.Drawing.Point(-3000, -3000);

			WinAutomation.Actions.Runtime.CompiledJob.RawDate1 = "bBzg!r3zu1_rq,cTp,V#*O";
			myJob = new MyJob();

			#region set local command line variables
			CompiledJob.CommandLineArguments = new System.Collections.Generic.List<string>(_CommandLineArguments);
			#endregion

			#region Subscribe All Events
			
			myJob.JobCompleted += Job_JobCompleted;
			myJob.RequestSettings += Job_RequestSettings;
			myJob.DisplayNotification += Job_DisplayNotification;
			// Events are wired before the job thread starts, so completion and notifications
			// cannot be missed.
			myJob.SetCurrentTriggerVariables(null);
			
			myJob.LoadPersistentVariablesForCompiledJobs();
			#endregion

			// the progress and stop notification window, it is always initialized, even if it is not to be displayed because the same execution path is used to pass settings to it to initialize it
			// even when the job is not monitored,
			_FormNotifier = new WinAutomation.Shared.Runtime.FormNotifier(new System.Guid("4e821e52-940f-4a45-858a-7e2f27e0563d"), "ForceDotnet32bitOnExeFiles");
			// The notifier is shown only for an interactive, non-SYSTEM session. Otherwise the
			// stop and step handlers stay unhooked and IsNotifierOpen remains false.
			if (!System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem && System.Environment.UserInteractive)
			{

				_FormNotifier.PlaceInBottomRightCorner();

				_FormNotifier.StopInstance += Notifier_StopInstance;
				_FormNotifier.NotifierClosed += Notifier_Closed;
				myJob.EnteringStep += Job_EnteringStep;

				// The notifier gets its own thread and message loop, so it stays responsive while
				// the host form's thread is in use.
				var threadForNotifier = new System.Threading.Thread(() =>
				{
					System.Windows.Forms.Application.Run(_FormNotifier);
				}
				);
				threadForNotifier.Start();
				IsNotifierOpen = true;

			}

			#region Start Job Thread
			// The job runs on an STA thread, which the WinForms folder dialog used by the first
			// step requires.
			_JobThread = new System.Threading.Thread(myJob.Execute);
			_JobThread.SetApartmentState(System.Threading.ApartmentState.STA);
			_JobThread.Start();
			#endregion

		}
	}
}
