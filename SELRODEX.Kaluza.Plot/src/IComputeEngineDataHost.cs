/*
 * Contract for an object that owns compute-engine definitions and receives the engine's results.
 * It exposes flags for visibility, export, errors and a pending asynchronous result, plus a
 * VisibleChanged event. It also takes callbacks for completed data requests and unhandled engine
 * errors.
 */
using SELRODEX.Kaluza.Compute;
using System;
using System.Windows;
using System.Windows.Controls;

namespace SELRODEX.Kaluza.Plot
{
	public interface IComputeEngineDataHost
	{
		bool IsComputeEngineVisible
		{
			get;
		}

		bool IsUserInterfaceVisible
		{
			get;
		}

		bool IsExport
		{
			get;
		}

		bool HasErrors
		{
			get;
		}

		event EventHandler VisibleChanged;

		void ClearErrors();

		void InvalidateData();

		bool UpdateComputeEngineDefinitions();

		void DeleteComputeEngineDefinitions();

		void OnComputeEngineGetDataCompleted(ComputeEngineGetDataCompletedEventArgs e);

		void OnComputeEngineUnhandledError(Exception ex);

        bool IsWaittingAsynResult { get; }
    }
}
