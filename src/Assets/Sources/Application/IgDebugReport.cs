using System;
using System.IO;
using UnityEngine;

// Keeps the errors and exceptions of the running session, with their stack traces,
// in a report file under the persistent data path
public static class IgDebugReport
{
	static readonly string reportFile = "debug_report.txt";

	static bool initialized = false;
	static bool reportStarted = false;

	static string reportPath
	{
		get { return Path.Combine(Application.persistentDataPath, reportFile); }
	}

	public static void Init()
	{
		if (initialized)
			return;

		initialized = true;
		Application.logMessageReceived += OnLogMessage;
	}

	static void OnLogMessage(string condition, string stackTrace, LogType type)
	{
		if (type == LogType.Log || type == LogType.Warning)
			return;

		string entry = string.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}: {2}\n{3}\n", DateTime.Now, type, condition, stackTrace);
		try
		{
			if (!reportStarted)
			{
				File.WriteAllText(reportPath, entry);
				reportStarted = true;
			}
			else
			{
				File.AppendAllText(reportPath, entry);
			}
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}
}
