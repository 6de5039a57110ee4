/*
 * Sends runtime errors and exceptions from Unity's log to the server as crash reports, queued as
 * web requests. Initialize subscribes the handler. Reports go out only outside the editor, only
 * for a logged-in user, and at most one error and one exception per run.
 */
using System;
using System.Diagnostics;
using Data.Json;
using Data.User;
using UnityEngine;

public static class CrashReporter
{
	/// <summary>
	/// Static flags that allow one report per log type for the life of the process; nothing resets
	/// them.
	/// </summary>
	private static bool m_DidLogError;
	private static bool m_DidLogException;

	public static void Initialize()
	{
        Application.logMessageReceived += OnLogMessageReceived;
	}

	private static void OnLogMessageReceived(string condition, string stackTrace, LogType type)
	{
		if (Application.isEditor)
			return;

		if (!UserProfile.currentUser.isLoggedIn)
			return;
		
		switch (type)
		{
			case LogType.Error:
				if (!m_DidLogError)
				{
					SendReport(condition, stackTrace);
					m_DidLogError = true;
				}
				break;
			
			case LogType.Exception:
				if (!m_DidLogException)
				{
					SendReport(condition, stackTrace);
					m_DidLogException = true;
				}
				break;
            
				// Assert not handled because any Assert should be a programming error
		}
	}

	private static void SendReport(string condition, string stackTrace)
	{
		var request = new ReportCrashRequest(condition, stackTrace);
		var webRequest = new TeldelixWebRequest<JsonResponse>(WebConfig.webHostAPI + "reportError.php", request);
		RequestQueue.AddRequest(webRequest);
	}

	public static void LogError(string message)
	{
		if (Application.isEditor)
		{
			UnityEngine.Debug.LogError(message);
			return;
		}

		// Skips this method's own frame so the trace starts at the caller. The handler is called
		// directly, so outside the editor the message is not written to Unity's log.
		var stackTrace = new StackTrace(1);
		OnLogMessageReceived(message, stackTrace.ToString(), LogType.Error);
	}
}
