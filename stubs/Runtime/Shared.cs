// Stand-in for the robot runtime library: what a job reports to its host, and its persistent variables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using WinAutomation.Shared.Runtime.Variants;

namespace WinAutomation.Shared.Runtime
{
	public enum RunStatus { Succeeded, FailedToEvenStart, FailedWhileRunning, CanceledByUser }

	public enum SettingsGroupEnum { }

	public class PlatformSettingsForRunningJobs { }

	public class RunResult
	{
		public RunResult(RunStatus runStatus, string errorMessage, string failedFunction, int failedAction, Exception exception)
		{
			RunStatus = runStatus;
			ErrorMessage = errorMessage;
			FailedFunction = failedFunction;
			FailedAction = failedAction;
			Exception = exception;
		}

		public RunStatus RunStatus { get; private set; }
		public string ErrorMessage { get; private set; }
		public string FailedFunction { get; private set; }
		public int FailedAction { get; private set; }
		public Exception Exception { get; private set; }
	}

	/// <summary>The named variables as XML, their values encrypted for the current user when asked.</summary>
	public class SerializedVariablesCollection
	{
		public SerializedVariablesCollection(Dictionary<string, Variant> variables, bool encrypt, string[] variableNames)
		{
			CollectionInXml = new XElement("variables", new XAttribute("encrypted", encrypt), variableNames.Select(name =>
				new XElement("variable", new XAttribute("name", name), new XAttribute("type", variables[name].GetType().FullName),
					encrypt ? Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(variables[name].ToString()), null, DataProtectionScope.CurrentUser)) : variables[name].ToString()))).ToString();
		}

		public string CollectionInXml { get; private set; }

		public static Dictionary<string, Variant> ReadVariables(string xml)
		{
			var root = XElement.Parse(xml);
			var encrypted = (bool)root.Attribute("encrypted");
			return root.Elements("variable").ToDictionary(variable => (string)variable.Attribute("name"), variable =>
				(Variant)Activator.CreateInstance(typeof(Variant).Assembly.GetType((string)variable.Attribute("type")),
					encrypted ? Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(variable.Value), null, DataProtectionScope.CurrentUser)) : variable.Value));
		}
	}
}
