/*
 * Static debug-logging helpers named by colour. Every method carries Conditional("DEBUG"), so the
 * compiler drops calls to them, along with the evaluation of their arguments, unless DEBUG is
 * defined where the call is written.
 */
using UnityEngine;
using System.Diagnostics;

public static class Tracer
{
	#region constant
	/// <summary>
	/// Used as the message when a colour method without the Log prefix is called with no argument.
	/// </summary>
	private const string PREFIX = "------------------------------------ ";
	#endregion

	#region late-cycle 
	static Tracer()
	{
	}
	#endregion

	#region public being
	public static bool AlwaysIncludePrefix;
	#endregion

	#region public static methods
	[Conditional("DEBUG")]
	public static void Red(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void Green(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void Blue(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void Yellow(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void Cyan(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void Magenta(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void Black(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void Grey(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void White(string message = PREFIX)
	{
	}

	[Conditional("DEBUG")]
	public static void LogRed(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogGreen(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogBlue(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogYellow(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogCyan(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogMagenta(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogBlack(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogGrey(string message)
	{
	}

	[Conditional("DEBUG")]
	public static void LogWhite(string message)
	{
	}

	[Conditional("DEBUG")]
	private static void Log(string color, string prefix, string message)
	{
		// Wraps prefix and message in a Unity rich-text colour tag: ("red", PREFIX, "hi") gives
		// <color=red>, then the dashes, a space and hi, then </color>.
		UnityEngine.Debug.Log(string.Format("<color={0}>{1}{2}</color>", color, prefix, message));
	}

	[Conditional("DEBUG")]
	public static void Test()
	{
	}
	#endregion
}
