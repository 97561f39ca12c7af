/*
 * Runs the service's work in the background. OnStart returns at once and hands startup to a
 * background thread, which reads settings, opens the shared JobManager with a cancellation token,
 * hosts the WCF endpoint and subscribes to TFS check-in events. OnStop takes the same lock,
 * unsubscribes, then disposes the host, cancels the token and closes the JobManager. A startup
 * failure stops the service and ends the process.
 */
namespace TfsGiggle.EngineService
{
	using System;
	using System.ComponentModel;
	using System.Configuration;
	using System.Diagnostics;
	using System.ServiceProcess;
	using System.Threading;

	using TfsGiggle.Core;

	public class TfsGiggleService : ServiceBase
	{
		#region constructor

		public TfsGiggleService( )
		{
			InitializeComponent();
		}

		#endregion


		#region internal members

		// Use NLog logging library for logging.
		static private readonly LoggerWithEventId _logger = ( LoggerWithEventId ) NLog.LogManager.GetCurrentClassLogger( typeof ( LoggerWithEventId ) );

		private readonly CancellationTokenSource _tokenSource = new CancellationTokenSource();

		private readonly WCFUtil _hostService = new WCFUtil();

		/// <summary>
		/// Ids from the check-in subscription, null until Start finishes, and passed as they are to
		/// the unsubscribe in OnStop.
		/// </summary>
		private int[] _subscriptionIds;

		// Held through startup and stop, so a stop waits for a startup still running
		private readonly object _startStopLock = new object();

		private IContainer components;
		#endregion

		#region start and stop

		// Automatically called by the OS
		protected override void OnStart( string[] args )
		{
			_logger.Trace( "enter" );
			if ( ( args != null )
				 && ( args.Length > 0 ) 
				 && ( args[0].ToLowerInvariant().Equals( "debug" ) ) )
			{
				Debugger.Launch();
			}

			// Startup runs on its own thread so OnStart returns quickly to the service control
			// manager, and as a background thread it cannot keep the process alive.
			var t = new Thread( this.Start );
			t.IsBackground = true;
			t.Start();
		}


		private void Start()
		{
			_logger.Trace( "enter" );
			try
			{
				lock ( _startStopLock )
				{
					// A stop that came first leaves nothing to start
					if ( _tokenSource.IsCancellationRequested )
					{
						return;
					}

					var dir = ConfigurationManager.AppSettings[ @"DataDirectory" ];
					var uri = new Uri( ConfigurationManager.AppSettings[ @"TfsUrl" ] );
					var server = TfsConfigurationServerFactoryImpl.GetConfigurationServer( uri );
					var port = int.Parse( ConfigurationManager.AppSettings[ @"Port" ] );

					JobManager.Instance.Open( dir, server, _tokenSource.Token );

					var uris = _hostService.HostThisService( port );

					// Only the first hosted address is registered with TFS for check-in
					// notifications.
					_subscriptionIds = TfsUtil.SubscribeToCheckinEvents( uri, uris[ 0 ] );

					_logger.Info( "TfsGiggle started" );
				}
			}
			catch ( Exception ex )
			{
				_logger.FatalExceptionWithEventId( EventId.BackgroundStart, "ups", ex );
				this.Stop();
				// After Stop, FailFast ends the process at once without running pending finally
				// blocks or finalizers.
				Environment.FailFast( "Exception caught in Start()", ex );
			}
		}

		// Automatically called by the OS
		protected override void OnStop()
		{
			_logger.Trace("enter");
			try
			{
				lock ( _startStopLock )
				{
					try
					{
						var uri = new Uri( ConfigurationManager.AppSettings [ @"TfsUrl" ] );
						TfsUtil.UnSubscribeToCheckinEvent( uri, _subscriptionIds );
					}
					finally
					{
						_hostService.Dispose();
						// These run even if unsubscribing throws, so the host, token and
						// JobManager are always released.
						_tokenSource.Cancel();
						_tokenSource.Dispose();

						// clean up
						JobManager.Instance.Dispose();
					}
					_logger.Info( "Service stopped" );
				}
			}
			catch ( Exception ex )
			{
				_logger.ErrorExceptionWithEventId( EventId.OnStopException, "Bad things happened in OnStop", ex );
			} 
		}

		#endregion

		#region IDisposable members

		protected override void Dispose( bool disposing )
		{
			if ( disposing && ( components != null ) )
			{
				this.components.Dispose();
				_hostService.Dispose();
				_tokenSource.Dispose();
			}
			base.Dispose( disposing );
		}

		#endregion

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.ServiceName = "TfsGiggle Service";
		}
	}
}
