/*
 * Hands plugins the host's services: FCS files, gates, statistics, worklist, plugin views and
 * logging, one getter each.
 */
namespace SELRODEX.Kaluza.Plugin
{
    public interface IPluginServiceProvider
    {
        FcsService GetFcsFileService();

        GateService GetGateService();

        StatisticService GetStatisticService();

        WorkListService GetWorkListService();

        PluginViewService GetPluginViewService();
        LogService GetLogService();
    }
}
