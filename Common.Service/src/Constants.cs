using Microsoft.Extensions.Logging;
using Common.Configuration;

namespace Common.Service
{
	///<summary>
	///		All global, and application-wide constants.
	///</summary>
	public class Constants
	{
		///<summary>
		///		Return value structures.
		///</summary>
		public enum RetValEnum
		{
			SUCCESS ,
			FAILURE ,
			FATAL,
			Ok = SUCCESS, OK = SUCCESS, Success = SUCCESS, Successful = SUCCESS,
			Error = FAILURE
		};

		private static ILogger theLog;

		///<summary>
		///		TheLog getter/setter.
		///</summary>
		public static ILogger LOG
		{
			get
			{
				// While no factory is configured, the last logger created is returned, or null if
				// none was ever made.
				if ( ConfigurationConstants.LOG_FACTORY != null )
				{
					// A new logger is created on every read while a factory is set.
					theLog = ConfigurationConstants.LOG_FACTORY.CreateLogger ( "Common.Service" );
				}
				return theLog;
			}
		}
	}
}
