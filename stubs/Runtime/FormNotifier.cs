// Stand-in for the robot runtime library: the progress window that shows a running job and lets the
// user stop it.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WinAutomation.Shared.Runtime
{
	public class FormNotifier : Form
	{
		public class StopInstanceEventArgs : EventArgs { }

		public class NotifierClosedEventArgs : EventArgs { }

		public event EventHandler<StopInstanceEventArgs> StopInstance;
		public event EventHandler<NotifierClosedEventArgs> NotifierClosed;

		private readonly Label _StepLabel = new Label { Dock = DockStyle.Top };
		private readonly Label _MessageLabel = new Label { Dock = DockStyle.Fill };
		private readonly Button _StopButton = new Button { Text = "Stop", Dock = DockStyle.Bottom };

		public FormNotifier(Guid instanceId, string jobName)
		{
			Text = jobName;
			FormBorderStyle = FormBorderStyle.FixedToolWindow;
			StartPosition = FormStartPosition.Manual;
			TopMost = true;
			Size = new Size(320, 120);
			Controls.AddRange(new Control[] { _MessageLabel, _StepLabel, _StopButton });
			_StopButton.Click += (sender, e) => StopInstance?.Invoke(this, new StopInstanceEventArgs());
			FormClosed += (sender, e) => NotifierClosed?.Invoke(this, new NotifierClosedEventArgs());
		}

		public void PlaceInBottomRightCorner()
		{
			var area = Screen.PrimaryScreen.WorkingArea;
			Location = new Point(area.Right - Width, area.Bottom - Height);
		}

		/// <summary>Called on the job's thread: the window shows the step once its own thread gets to it.</summary>
		public void LazyNotifyJobEnteringStep(string functionName, int stepNumber, string actionName, bool isWaitAction)
		{
			if (IsHandleCreated)
				BeginInvoke((Action)(() => _StepLabel.Text = functionName + ", step " + stepNumber + ": " + actionName + (isWaitAction ? " (waiting)" : "")));
		}

		public void NotifyJobMessage(string message)
		{
			_MessageLabel.Text = message;
		}

		public void NotifyJobCompleted(RunStatus runStatus, string failedFunction, int failedAction, string errorMessage)
		{
			_StepLabel.Text = runStatus + (runStatus == RunStatus.Succeeded ? "" : " at " + failedFunction + ", step " + failedAction);
			_MessageLabel.Text = errorMessage;
			_StopButton.Enabled = false;
		}
	}
}
