using System;
using System.Collections.Generic;
using System.Reflection;
using SELRODEX.Kaluza.Core;

namespace SELRODEX.Kaluza.Plot
{
	/// <summary>
	/// Collects the errors met while a plot or one of its parts computes or renders, and tells
	/// the hosting plot when errors appear or are cleared.
	/// </summary>
	public sealed class PlotErrorContainer
	{
		/// <summary>
		/// The shared result for a host without errors.
		/// </summary>
		public static readonly IEnumerable<KaluzaException> Empty = new KaluzaException[0];

		private readonly List<KaluzaException> _Errors = new List<KaluzaException>();

		public bool HasErrors
		{
			get { return _Errors.Count > 0; }
		}

		public IEnumerable<KaluzaException> Errors
		{
			get { return _Errors.AsReadOnly(); }
		}

		/// <summary>
		/// Adds errors gathered elsewhere, without notifying anyone.
		/// </summary>
		public void Add(IEnumerable<KaluzaException> errors)
		{
			if (errors == null) {
				throw new ArgumentNullException("errors");
			}
			_Errors.AddRange(errors);
		}

		/// <summary>
		/// Adds the error behind an exception and reports it to the host. An exception that does
		/// not map to a KaluzaException is rethrown wrapped.
		/// </summary>
		public void Add(IPlotErrorHost host, Exception ex)
		{
			KaluzaException exception = KaluzaException.GetKaluzaExceptionFromGenericException(ex);
			if (exception == null) {
				throw new TargetInvocationException(ex);
			}
			_Errors.Add(exception);
			if (host != null) {
				host.OnPlotError();
			}
		}

		/// <summary>
		/// Drops every error; the host is told only when there was one to drop.
		/// </summary>
		public void Clear(IPlotErrorHost host)
		{
			if (_Errors.Count == 0) {
				return;
			}
			_Errors.Clear();
			if (host != null) {
				host.OnResetPlotError();
			}
		}
	}
}
