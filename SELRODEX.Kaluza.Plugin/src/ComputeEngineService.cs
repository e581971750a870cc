/*
 * Fetches plot data from the compute engine for the histogram or scatter plot shown in a sheet
 * view. The blocking getters look up the plot's data host and swap its get-data-completed handler
 * for ComputeEngineGetDataCompleted. They then start GetDataAsync, wait on the analysis engine,
 * undo the swap, and read the result the handler stored in the shared _Data field. The
 * non-blocking path instead records the caller's handler in GetPlotDataAsyncCallbackList.
 * Completion then goes through GetPlotDataAsyncCallback, which undoes the swap, calls that handler
 * once and drops the entry. Because every blocking call reads the same _Data field, what it reads
 * is whatever completion was stored last.
 */
using SELRODEX.Kaluza.Compute;
using SELRODEX.Kaluza.Plot;
using SELRODEX.Kaluza.UI.Sheet.SheetItems;
using System;
using System.Collections.Generic;
using System.Windows;

namespace SELRODEX.Kaluza.Plugin
{
    internal class ComputeEngineService : BasePluginService
    {
        /// <summary>
        /// Args of the most recent completion accepted by ComputeEngineGetDataCompleted; the
        /// blocking getters read this right after the engine wait returns.
        /// </summary>
        protected ComputeEngineGetDataCompletedEventArgs _Data;
        /// <summary>
        /// Pending non-blocking requests, keyed by data host; each host holds one handler, so a
        /// second request before completion replaces the first caller's handler.
        /// </summary>
        private Dictionary<IComputeEngineProtocolDataItem, EventHandler<ComputeEngineGetDataCompletedEventArgs>> GetPlotDataAsyncCallbackList = new Dictionary<IComputeEngineProtocolDataItem, EventHandler<ComputeEngineGetDataCompletedEventArgs>>();

        public ComputeEngineService(PluginServiceManager host) : base(host) { }
        #region Compute Engine

        /// <summary>
        /// Blocking request for the histogram on the view's plot layer; returns the captured
        /// completion args, or null when no data host is found for the layer.
        /// </summary>
        private ComputeEngineGetDataCompletedEventArgs GetHistPlotDataSync(PlotSheetItemView selectedPlotView)
        {
            Histogram histogram = selectedPlotView.PlotDisplay.PlotSurface.PlotLayer as Histogram;

            var dataHost = ComputeEngineDataManager.Find(histogram);
            if (dataHost == null)
            {
                return null;
            }

            // Must be in place before GetDataAsync starts, so the completion is routed into _Data
            // rather than to the host's usual handler.
            ComputeEngineDataManager.ReplaceGetDataCompletedEvent(dataHost, ComputeEngineGetDataCompleted);

            dataHost.GetDataAsync();
            // Blocks on the analysis engine so the request has completed before the swap is undone
            // and _Data is returned.
            dataHost.Protocol.Analysis.Engine.Wait();

            // Reverses the handler swap made above, so later completions of this host no longer
            // write into _Data.
            ComputeEngineDataManager.ResetGetDataCompletedEvent(dataHost);

            return _Data;
        }

        /// <summary>
        /// Non-blocking histogram request; the given handler is called later through
        /// GetPlotDataAsyncCallback, and nothing happens when the layer has no data host.
        /// </summary>
        private void GetHistPlotDataAsync(PlotSheetItemView selectedPlotView, EventHandler<ComputeEngineGetDataCompletedEventArgs> handler)
        {
            Histogram histogram = selectedPlotView.PlotDisplay.PlotSurface.PlotLayer as Histogram;

            var dataHost = ComputeEngineDataManager.Find(histogram);
            if (dataHost == null)
            {
                return;
            }

            ComputeEngineDataManager.ReplaceGetDataCompletedEvent(dataHost, GetPlotDataAsyncCallback);

            // Add or overwrite: the handler from the latest request on a host is the one that gets
            // notified.
            if (!GetPlotDataAsyncCallbackList.ContainsKey(dataHost))
            {
                GetPlotDataAsyncCallbackList.Add(dataHost, handler);
            }
            else
            {
                GetPlotDataAsyncCallbackList[dataHost] = handler;
            }

            dataHost.GetDataAsync();
        }

        /// <summary>
        /// Completion for non-blocking requests: it ignores senders that are not protocol data
        /// items or are disposed, undoes the handler swap, then calls the registered handler and
        /// removes its entry.
        /// </summary>
        private void GetPlotDataAsyncCallback(object sender, Compute.ComputeEngineGetDataCompletedEventArgs e)
        {
            IComputeEngineProtocolDataItem computeEngineProtocolDataItem = sender as IComputeEngineProtocolDataItem;

            if (computeEngineProtocolDataItem == null)
            {
                return;
            }

            // A disposed host's completion is dropped before the reset, so its map entry and
            // swapped handler stay as they were.
            if (computeEngineProtocolDataItem.IsDisposed)
            {
                return;
            }

            ComputeEngineDataManager.ResetGetDataCompletedEvent(computeEngineProtocolDataItem);

            if (GetPlotDataAsyncCallbackList.ContainsKey(computeEngineProtocolDataItem))
            {
                var callback = GetPlotDataAsyncCallbackList[computeEngineProtocolDataItem];

                if (callback == null)
                {
                    return;
                }

                // The caller receives the original sender and args unchanged.
                callback(sender, e);
                GetPlotDataAsyncCallbackList.Remove(computeEngineProtocolDataItem);
            }
        }


        /// <summary>
        /// Completion for blocking requests: it stores the args in _Data unless the sender is not a
        /// protocol data item or is disposed, in which case _Data keeps its earlier value.
        /// </summary>
        private void ComputeEngineGetDataCompleted(object sender, Compute.ComputeEngineGetDataCompletedEventArgs e)
        {
            var item = sender as IComputeEngineProtocolDataItem;

            if (item == null)
            {
                return;
            }

            if (item.IsDisposed)
            {
                return;
            }

            _Data = e;
        }

        /// <summary>
        /// Returns the data array from the blocking histogram request, or null when the plot has no
        /// data host.
        /// </summary>
        public int[] GetHistogramPlotDataSync(PlotSheetItemView selectedPlotView)
        {
            var data = GetHistPlotDataSync(selectedPlotView);

            if (data == null)
            {
                return null;
            }

            var result = data.GetData();

            return result;
        }

        /// <param name="selectedPlotView"></param>
        /// <param name="size">Default 256</param>
        public int[] GetDotPlotBitmapDataSync(PlotSheetItemView selectedPlotView, out int size)
        {
            // A size of 256 is what the caller gets when no data host exists; otherwise it is
            // replaced by the completion's Size.
            size = 256;

            ScatterPlot scatterPlot = selectedPlotView.PlotDisplay.PlotSurface.PlotLayer as ScatterPlot;

            var dataHost = ComputeEngineDataManager.Find(scatterPlot);
            if (dataHost == null)
            {
                return null;
            }

            ComputeEngineDataManager.ReplaceGetDataCompletedEvent(dataHost, ComputeEngineGetDataCompleted);

            dataHost.GetDataAsync();
            dataHost.Protocol.Analysis.Engine.Wait();

            ComputeEngineDataManager.ResetGetDataCompletedEvent(dataHost);

            // _Data was filled by ComputeEngineGetDataCompleted while the engine wait above was
            // blocking.
            var data = _Data.GetData();

            size = _Data.Size;

            return data;
        }

        /// <param name="selectedPlotView"></param>
        /// <param name="size">Default 256</param>
        public void GetDotPlotMasterDataSync(PlotSheetItemView selectedPlotView, out int size, out int[] pixelData, out int[] pixelHeightData)
        {
            // Every out parameter gets a value first, because C# requires them to be assigned
            // before the early return.
            size = 256;
            pixelData = null;
            pixelHeightData = null;
            ScatterPlot scatterPlot = selectedPlotView.PlotDisplay.PlotSurface.PlotLayer as ScatterPlot;

            var dataHost = ComputeEngineDataManager.Find(scatterPlot);
            if (dataHost == null)
            {
                return;
            }

            ComputeEngineDataManager.ReplaceGetDataCompletedEvent(dataHost, ComputeEngineGetDataCompleted);

            dataHost.GetDataAsync();
            dataHost.Protocol.Analysis.Engine.Wait();

            ComputeEngineDataManager.ResetGetDataCompletedEvent(dataHost);

            // Pixel values, pixel heights and Size all come from the same completion stored in
            // _Data.
            var data = _Data.GetData();
            var dataHeight = _Data.GetDataHeight();

            pixelData = data;
            pixelHeightData = dataHeight;
            size = _Data.Size;

        }

        #endregion
    }
}
