/*
 * Provides Debug logging that, being in the global namespace, takes precedence over
 * UnityEngine.Debug for unqualified calls from global-namespace code. Every method except
 * BuildMessage is Conditional, so calls to it are removed, arguments included, from code built
 * without ENABLE_LOG, or for Assert without both ENABLE_LOG and ENABLE_ASSERT. Errors, warnings
 * and failed asserts also log a stack trace through Util.LogStackTrace, and the params overloads
 * format their parts with BuildMessage.
 */
using UnityEngine;

public static class Debug
{
	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void Log(object message)
	{
		UnityEngine.Debug.Log(message);
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void Log(object message, Object context)
	{
		UnityEngine.Debug.Log(message, context);
	}

	/// <summary>
	/// Passes the last GameObject or Component among the parts as the log context, or null if there
	/// is none.
	/// </summary>
	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void Log(params object[] message)
	{
		Object context;
		var str = BuildMessage(message, out context);
		UnityEngine.Debug.Log(str, context);
	}
	
	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void LogError(object message)
	{
		UnityEngine.Debug.LogError(message);
		Util.LogStackTrace();
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void LogError(object message, Object context)
	{
		UnityEngine.Debug.LogError(message, context);
		Util.LogStackTrace();
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void LogError(params object[] message)
	{
		Object context;
		var str = BuildMessage(message, out context);
		UnityEngine.Debug.LogError(str, context);
		Util.LogStackTrace();
	}
	
	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void LogWarning(object message)
	{
		UnityEngine.Debug.LogWarning(message.ToString());
		Util.LogStackTrace();
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void LogWarning(object message, Object context)
	{
		UnityEngine.Debug.LogWarning(message.ToString(), context);
		Util.LogStackTrace();
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	public static void LogWarning(params object[] message)
	{
		Object context;
		var str = BuildMessage(message, out context);
		UnityEngine.Debug.LogWarning(str, context);
		Util.LogStackTrace();
	}
	
	/// <summary>
	/// The two Conditional attributes combine, so the call is kept if either symbol is defined.
	/// </summary>
	[System.Diagnostics.Conditional("ENABLE_LOG")]
	[System.Diagnostics.Conditional("ENABLE_ASSERT")]
	public static void Assert(bool condition)
	{
		if (condition == false)
		{
			UnityEngine.Debug.LogError("Assert false");
			Util.LogStackTrace();
		}
	}

	[System.Diagnostics.Conditional("ENABLE_LOG")]
	[System.Diagnostics.Conditional("ENABLE_ASSERT")]
	public static void Assert(bool condition, params object[] message)
	{
		if (condition == false)
		{
			Object context;
			var str = BuildMessage(message, out context);
			UnityEngine.Debug.LogError("ASSERT : " + str, context);
			Util.LogStackTrace();
		}
	}
	
	/// <summary>
	/// Joins parts with " : ": GameObjects and Components are quoted with the name Util.GetRootName
	/// gives, components adding their type in brackets, strings go in raw, null as &lt;null&gt;,
	/// and anything else is quoted via ToString. Example: "hit", a Rigidbody and 3 give hit :
	/// 'name[Rigidbody]' : '3', with the Rigidbody as context.
	/// </summary>
	public static string BuildMessage(object[] parts, out Object context)
	{
		context = null;
		var builder = new System.Text.StringBuilder();
		for(int i = 0; i < parts.Length; i++)	
		{
			var part = parts[i];
			if (i > 0)
				builder.Append(" : ");
			if (part is GameObject)
			{
				var go = (GameObject)part;
				builder.Append("'").Append(Util.GetRootName(go)).Append("'");
				context = go;
			}
			else if (part is Component)
			{
				var component = (Component)part;
				builder.Append("'").Append(Util.GetRootName(component.gameObject)).Append("[").Append(component.GetType().Name).Append("]").Append("'");
				context = component;
			}
			else if (part is string)
			{
				builder.Append((string)part);
			}
			else if (part == null)
			{
				builder.Append("<null>");
			}
			else
			{
				builder.Append("'").Append(part.ToString()).Append("'");
			}
		}
		return builder.ToString();
	}
}
