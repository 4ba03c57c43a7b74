/*
 * Module tags for log entries, numbered explicitly from none (0) to LICENSE (5).
 */
namespace Lantalix.Util.Logging
{
    /// <summary>
		/// The different module categories of the log file.
        /// </summary>
	public enum Category
	{
		none		= 0,
		CONFIG		= 1,
		COMM		= 2,
		BM			= 3,
		GUI			= 4,
        LICENSE     = 5
	}
}
