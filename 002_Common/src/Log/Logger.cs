/*
 * Logging contract: four levels, each taking a message plus optional arguments.
 */
namespace Common.Log
{
	public interface Logger
	{
		void Info(string message, params object[] args);
		void Warn(string message, params object[] args);
		void Error(string message, params object[] args);
		void Debug(string message, params object[] args);
	}
}
