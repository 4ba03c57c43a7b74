/*
 * Log levels: debug (0) ranks below error (1) against a threshold.
 */
namespace Lantalix.Util.Logging
{
	/// <summary>
	/// A definition of the different levels of logger severity.
	/// </summary>
	public enum Severity
	{
		debug,
		error
	}
}
