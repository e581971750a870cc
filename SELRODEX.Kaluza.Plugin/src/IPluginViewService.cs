using System.Windows.Controls;
using DevComponents.WpfRibbon;
using SELRODEX.Kaluza.Plugin.DataObject;

#pragma warning disable 1591
namespace SELRODEX.Kaluza.Plugin
{
	/// <summary>
	/// Entry point through which a plug-in gets its set of services.
	/// </summary>
	public static class ServiceProviderFactory
	{
		/// <summary>
		/// Creates the Service Provider based on the object.  Always returns a non-null value.
		/// </summary>
		/// <param name="host">The host object which can provide services as a plug-in.</param>
		/// <returns>An IPluginServiceProvider instance.</returns>
		public static IPluginServiceProvider CreateServiceProvider(object host)
		{
			return new PluginServiceProvider(host);
		}
	}

	/// <summary>
	/// plugin service provider class for Kaluza
	/// </summary>
	internal class PluginServiceProvider : IPluginServiceProvider
	{
		private FcsService _FcsService;
		private GateService _GateService;
		private StatisticService _StatisticService;
		private WorkListService _WorkListService;
		private LogService _LogService;
		private PluginViewService _SingleSelectionViewService;

		/// <summary>
		/// Initializes a new instance of the <see cref="PluginServiceProvider"/> class.
		/// </summary>
		/// <param name="host">The host.</param>
		public PluginServiceProvider(object host)
		{
			// The host is expected to be an AnalysisSheetManagerPresenter; any other object leaves
			// manager null and this line then throws a NullReferenceException.
			Kaluza.UI.Sheet.AnalysisSheetManagerPresenter manager = host as Kaluza.UI.Sheet.AnalysisSheetManagerPresenter;
			PluginServiceManager pm = new PluginServiceManager(manager.Model, manager);

			// All model-backed services share one PluginServiceManager, so they act on the same
			// model and current worklist entry.
			this._FcsService = new FcsService(pm);
			this._GateService = new GateService(pm);
			this._StatisticService = new StatisticService(pm);
			this._WorkListService = new WorkListService(pm);
			// LogService has only static members; this instance exists so that it can be handed
			// out through GetLogService.
			this._LogService = new LogService();
			// The view service is bound to the single view instance and its plug-in ribbon bar
			// panel as they are when the provider is created.
			this._SingleSelectionViewService = new PluginViewService(manager.SingleViewInstance, manager.SingleViewInstance.GetPluginRibbonBarPanel());
		}

		/// <summary>
		/// Gets the FCS file service.
		/// </summary>
		/// <returns>An instance of the FCS service.</returns>
		public FcsService GetFcsFileService()
		{
			// Every getter returns the same instance created in the constructor, never a new one.
			return this._FcsService;
		}

		/// <summary>
		/// Gets the Gate service.
		/// </summary>
		/// <returns>An instance of the gate service.</returns>
		public GateService GetGateService()
		{
			return this._GateService;
		}

		/// <summary>
		/// Gets the statistics service.
		/// </summary>
		/// <returns>An instance of the statistics service.</returns>
		public StatisticService GetStatisticService()
		{
			return this._StatisticService;
		}

		/// <summary>
		/// Gets the workspace service.
		/// </summary>
		/// <returns>An instance of the workspace service.</returns>
		public WorkListService GetWorkListService()
		{
			return this._WorkListService;
		}

		/// <summary>
		/// Gets the view service.
		/// </summary>
		/// <returns>An instance of the view service.</returns>
		public PluginViewService GetPluginViewService()
		{
			return this._SingleSelectionViewService;
		}

		/// <summary>
		/// Gets the log service.
		/// </summary>
		/// <returns>An instance of the log service.</returns>
		public LogService GetLogService()
		{
			return this._LogService;
		}
	}
}
