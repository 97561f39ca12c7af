/*
 * Runs the Windows service process: Main hooks a handler that logs any unhandled exception in the
 * app domain as fatal, then hands the service to the service control manager, which blocks until
 * it stops.
 */
namespace TfsGiggle.EngineService
{
	using System;
	using System.ServiceProcess;

	using TfsGiggle.Core;

	internal static class Program
	{
		#region internal members

		// Use NLog logging library for logging.
		static private readonly LoggerWithEventId _logger = ( LoggerWithEventId ) NLog.LogManager.GetCurrentClassLogger( typeof ( LoggerWithEventId ) );
		#endregion

		/// <summary> Main program entry point for the Service. </summary>
		static private void Main()
		{
			var servicesToRun = new ServiceBase[ ] 
			{ 
				new TfsGiggleService() 
			};

			// Log unhandled exceptions
			AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;

			ServiceBase.Run( servicesToRun );
		}

		static private void CurrentDomain_UnhandledException( object sender, UnhandledExceptionEventArgs e )
		{
			var ex = e.ExceptionObject as Exception;
			if ( ex == null )
			{
				// A thrown object that is not an Exception is wrapped with its string form, so the
				// logger always gets an Exception.
				ex = new Exception( e.ExceptionObject.ToString() );
			}
			_logger.FatalExceptionWithEventId( EventId.CurrentDomainUnhandledException, "Unhandled exception caught.", ex );
		}
	}
}
