/*
 * Runs the robot's FormContainerOfExeJob in this process on one shared STA thread and waits for
 * its folder dialog. It answers the dialog on that thread by walking the dialog's tree to a folder
 * and clicking a button. It then checks the process exit code and, through Mono.Cecil, each file's
 * 32-bit-required flag. Each test gets its own temporary folder, which Dispose deletes while also
 * resetting the exit code.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Mono.Cecil;
using WinAutomation.Actions.Runtime;
using Xunit;

/// <summary>Runs the robot as Program.Main joins it and answers its folder dialog as a user would.</summary>
public class RobotTests : IDisposable
{
	/// <summary>
	/// Copied in as a known .NET program; the Cancel test expects the copy to be unmarked, so this
	/// assembly must not already require 32-bit.
	/// </summary>
	private static readonly string ManagedExe = typeof(FormContainerOfExeJob).Assembly.Location;
	private readonly string _Folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

	public void Dispose()
	{
		Directory.Delete(_Folder, true);
		// RunRobot reads this process-wide value as the robot's result, so a code left by one test
		// would otherwise carry into the next.
		Environment.ExitCode = 0;
	}

	// One STA thread runs each robot's loop in turn: Mono's X11 driver hands the quit that Application.Exit
	// posts from a job's thread to the thread that used the driver first.
	private static readonly BlockingCollection<Action> RobotThreadWork = new BlockingCollection<Action>();

	static RobotTests()
	{
		var robotThread = new Thread(() => { foreach (var work in RobotThreadWork.GetConsumingEnumerable()) work(); }) { IsBackground = true };
		robotThread.SetApartmentState(ApartmentState.STA);
		robotThread.Start();
	}

	private static int RunRobot(Action<Form> answerDialog)
	{
		var loopEnded = new ManualResetEventSlim();
		RobotThreadWork.Add(() => { Application.Run(new FormContainerOfExeJob(new string[0])); loopEnded.Set(); });
		// Polls for up to 30 s (300 × 100 ms) until a second form is open, then takes the last one
		// opened as the dialog.
		for (var waited = 0; Application.OpenForms.Count < 2 && waited < 300; waited++)
			Thread.Sleep(100);
		var dialog = Application.OpenForms[Application.OpenForms.Count - 1];
		// Invoke runs the answer on the robot thread, which owns the dialog's controls, and
		// returns once the answer is done.
		dialog.Invoke(answerDialog, dialog);
		Assert.True(loopEnded.Wait(60000));
		return Environment.ExitCode;
	}

	private static Action<Form> Choose(string folder, string button)
	{
		return dialog =>
		{
			var tree = dialog.Controls.OfType<TreeView>().Single();
			// Drawing each expanded node can hang Mono's X11 driver while another thread runs a message loop.
			tree.BeginUpdate();
			var node = tree.Nodes[0].Nodes.Cast<TreeNode>().First(child => child.Text == "My Computer");
			node.Expand();
			node = node.Nodes.Cast<TreeNode>().First(child => "/".Equals(child.Tag));
			// A leading slash gives an empty first segment, so "/tmp/x" walks "tmp" then "x";
			// First throws, failing the test, if a name is missing.
			foreach (var name in folder.Split('/').Where(name => name != ""))
			{
				node.Expand();
				node = node.Nodes.Cast<TreeNode>().First(child => child.Text == name);
			}
			tree.SelectedNode = node;
			tree.EndUpdate();
			dialog.Controls.OfType<Button>().Single(control => control.Text == button).PerformClick();
		};
	}

	private static bool Is32BitRequired(string file)
	{
		using (var module = ModuleDefinition.ReadModule(file))
			return module.Attributes.HasFlag(ModuleAttributes.Required32Bit);
	}

	[Fact]
	public void OkMarksEachExeOfTheFolder32BitRequired()
	{
		foreach (var name in new[] { "a.exe", "b.exe", "library.dll" })
			File.Copy(ManagedExe, Path.Combine(_Folder, name));
		Assert.Equal(0, RunRobot(Choose(_Folder, "OK")));
		Assert.True(Is32BitRequired(Path.Combine(_Folder, "a.exe")));
		Assert.True(Is32BitRequired(Path.Combine(_Folder, "b.exe")));
		// Only .exe files count: the .dll must stay byte for byte as it was copied.
		Assert.Equal(File.ReadAllBytes(ManagedExe), File.ReadAllBytes(Path.Combine(_Folder, "library.dll")));
	}

	[Fact]
	public void CancelStopsTheRobotBeforeAnyFileIsChanged()
	{
		File.Copy(ManagedExe, Path.Combine(_Folder, "a.exe"));
		Assert.Equal(0, RunRobot(Choose(_Folder, "Cancel")));
		Assert.False(Is32BitRequired(Path.Combine(_Folder, "a.exe")));
	}

	[Fact]
	public void AnExeThatIsNotDotNetStopsTheRobotWithExitCode1()
	{
		File.WriteAllText(Path.Combine(_Folder, "script.exe"), "echo not a .NET program");
		Assert.Equal(1, RunRobot(Choose(_Folder, "OK")));
	}

	[Fact]
	public void AStartingFolderThatDoesNotExistEndsTheJobWithExitCode1()
	{
		// OK is clicked without choosing a folder, so the dialog returns the folder it started
		// with.
		Assert.Equal(1, RunRobot(dialog => dialog.Controls.OfType<Button>().Single(control => control.Text == "OK").PerformClick()));
	}
}
