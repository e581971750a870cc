/*
 * Base class for the application entry, built on WindowsFormsApplicationBase single-instance
 * support. The first launch parses the command line, may show a splash screen, lets a subclass
 * create the KaluzaApplication, and runs it while logging data-binding failures. Later launches
 * are forwarded to OnStartupNextInstance, which activates the running application and opens the
 * files named on their command line. Disposing releases the application instance.
 */
using System;
using System.Runtime.CompilerServices;
using Microsoft.VisualBasic.ApplicationServices;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.UI.Common
{
	public abstract class SingleInstanceManager : WindowsFormsApplicationBase, IDisposable
	{
		private KaluzaApplication _App;
		public KaluzaApplication App
		{
			get
			{
				// Throws until a subclass assigns the application through the protected setter,
				// and again after Dispose clears it.
				if (_App == null)
					throw new InvalidOperationException("Application not started.");
				return _App;
			}
			protected set { _App = value; }
		}
		protected abstract string SplashScreenName { get; }
		protected SplashScreen SplashWindow { get; private set; }

		protected SingleInstanceManager()
		{
			// Makes the base class hand later launches to this process through
			// OnStartupNextInstance.
			IsSingleInstance = true;
		}

		~SingleInstanceManager()
		{
			Dispose(false);
		}

		protected override bool OnStartup(StartupEventArgs eventArgs)
		{
			var parameters = new CommandLineParameters(eventArgs.CommandLine);

			// The splash screen is shown only when the launch is not quiet and the mode is
			// Analysis.
			if (!parameters.Quiet)
			if (ApplicationMode.CurrentMode == KaluzaModes.Analysis) // Tests don't want splash!
				OpenSplashScreen();

			StartApplication(parameters);
			// App.Run has already returned by this point. Returning false tells the base class to
			// cancel its own startup sequence.
			return false;
		}

		private void OpenSplashScreen()
		{
			SplashWindow = new SplashScreen(SplashScreenName);
			SplashWindow.Show(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StartApplication(CommandLineParameters parameters)
		{
			CreateApplication(parameters);
			// catch binding errors/exceptions from data bindings
			// solution found on http://stackoverflow.com/questions/564406/can-you-configure-wpf-to-throw-an-exception-when-a-binding-fails
			try
			{
				// The trace is attached before Run and closed in finally, so it is removed even
				// when Run throws.
				DataBindingTracer.SetTrace(OnDataBindingFailure);
				// launch application inside try ... finally block
				App.Run();
			}
			finally
			{
				DataBindingTracer.CloseTrace();
			}
		}

		private void OnDataBindingFailure(string message)
		{
			  var exception = new KaluzaException(CommonMessages.DataBindingError(message));
			  KaluzaExceptionLogger.AppendExceptionToLogFile(exception);
		}

		protected abstract void CreateApplication(CommandLineParameters parameters);

		protected override void OnStartupNextInstance(StartupNextInstanceEventArgs eventArgs)
		{
			// Launches that arrive before the application exists or is initialized are ignored,
			// along with their files.
			if (_App == null) return;
			if (!App.IsInitialized) return;
			try
			{
				base.OnStartupNextInstance(eventArgs);
				App.Activate();
				var parameters = new CommandLineParameters(eventArgs.CommandLine);
				App.Mainframe.ProcessCommandLineFiles(parameters.Files);
			}
			catch (Exception exc)
			{
				// Errors are reported through the application instead of escaping into the base
				// class's forwarding code.
				App.ReportException(exc);
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// The finalizer path does nothing. Only an explicit Dispose releases the application,
			// and clearing _App makes a second Dispose a no-op.
			if (!disposing) return;
			if (_App == null) return;
			_App.Dispose();
			_App = null;
		}
	}
}
