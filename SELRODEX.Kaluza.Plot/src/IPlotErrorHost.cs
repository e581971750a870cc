/*
 * Exposes a host's error flag and collected KaluzaException list, with callbacks that raise or
 * reset the plot error.
 */
using SELRODEX.Kaluza.Core;
using System.Collections.Generic;

namespace SELRODEX.Kaluza.Plot
{
	public interface IPlotErrorHost
	{
		bool HasErrors
		{
			get;
		}

		IEnumerable<KaluzaException> Errors
		{
			get;
		}

		void OnResetPlotError();

		void OnPlotError();
	}
}
