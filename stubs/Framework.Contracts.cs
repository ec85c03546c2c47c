// Stand-in for the server framework's logger contract (not served by any registry): the overloads the plug-in calls.
using System;

namespace QuaveVio.Framework.Contracts
{
	public interface IAppLog
	{
		void LogVerbose(string message);
		void LogVerbose(string format, params object[] args);
		void LogInformation(string message);
		void LogWarning(string message);
		void LogError(string message);
		void LogError(Exception exception);
		void LogError(string message, Exception exception);
	}
}
