/*
 * Implements Logger by formatting with string.Format and sending Info, Warn and Error to the Unity
 * console at matching severity, while Debug messages are dropped.
 */
using UnityEngine;

namespace Common.Log
{
	public class UnityConsoleLogger : Logger
	{
		public void Info(string message, params object[] args)
		{
			UnityEngine.Debug.Log(string.Format(message, args));
		}

		public void Warn(string message, params object[] args)
		{
			UnityEngine.Debug.LogWarning(string.Format(message, args));
		}

		public void Error(string message, params object[] args)
		{
			UnityEngine.Debug.LogError(string.Format(message, args));
		}

		public void Debug(string message, params object[] args)
		{
		}
	}
}
