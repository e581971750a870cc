/*
 * Keeps compute-engine data items and the plot hosts that own them in step with the engine, as one
 * static registry. A host must be added before items can be attached to it, and the first host
 * added while an engine is current hooks the engine's Synchronize event. On each synchronize, and
 * when a host's visibility changes, host definitions are rebuilt or deleted inside an engine
 * transaction. Item changes and data requests are batched through pending sets and sent through
 * the current thread's dispatcher. Results and errors reach a host only when it is exporting or
 * visible both to the engine and to the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SELRODEX.Kaluza.Compute;
using System.Windows.Threading;

namespace SELRODEX.Kaluza.Plot
{
    public static class ComputeEngineDataManager
    {
        #region Data mangagement.
        /// <summary>
        /// Every registered host; items can only be attached to hosts in this set.
        /// </summary>
        private static readonly HashSet<IComputeEngineDataHost> _Hosts = new HashSet<IComputeEngineDataHost>();
        /// <summary>
        /// Maps each item to its owning host; one host may own many items, and an item can be
        /// registered only once because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private static readonly Dictionary<IComputeEngineProtocolDataItem, IComputeEngineDataHost> _Items = new Dictionary<IComputeEngineProtocolDataItem, IComputeEngineDataHost>();
        /// <summary>
        /// Items waiting for a data refresh; RefreshComputeEngineData uses it both to drop repeated
        /// requests and to decide which call runs the batch.
        /// </summary>
        private static readonly HashSet<IComputeEngineProtocolDataItem> _InvalidItems = new HashSet<IComputeEngineProtocolDataItem>();
        /// <summary>
        /// Hosts waiting for InvalidateData; the first host added to an empty set schedules one
        /// dispatcher callback for the whole set.
        /// </summary>
        private static readonly HashSet<IComputeEngineDataHost> _InvalidHosts = new HashSet<IComputeEngineDataHost>();
        /// <summary>
        /// True while UpdateComputeEngineDefinitions is attached to the engine's Synchronize event,
        /// so it is attached once and detached once.
        /// </summary>
        private static bool _IsSynchronizing;
        /// <summary>
        /// Handlers that ReplaceGetDataCompletedEvent put in place of the manager's own handler,
        /// kept so they can be detached later.
        /// </summary>
        private static readonly Dictionary<IComputeEngineProtocolDataItem, EventHandler<ComputeEngineGetDataCompletedEventArgs>>
            _ItemEventRelation = new Dictionary<IComputeEngineProtocolDataItem, EventHandler<ComputeEngineGetDataCompletedEventArgs>>();
        #endregion

        #region PublicMethods
        public static void Add(IComputeEngineDataHost host)
        {
            if (host == null)
            {
                throw new ArgumentNullException("host");
            }
            _Hosts.Add(host);
            // The event handler is attached even when the host is already in the set.
            host.VisibleChanged += ComputeEngineDataHostVisibleChanged;
            // The Synchronize subscription happens only when an engine is current at this moment;
            // if none is, a later Add must hook it.
            if (!_IsSynchronizing && KaluzaComputeEngine.Current != null)
            {
                _IsSynchronizing = true;
                KaluzaComputeEngine.Current.Synchronize += UpdateComputeEngineDefinitions;
            }
        }

        /// <summary>
        /// Undoes ReplaceGetDataCompletedEvent: the manager's handler is put back and the recorded
        /// replacement is detached and forgotten. Nothing happens unless a replacement was recorded
        /// for a managed item.
        /// </summary>
        public static void ResetGetDataCompletedEvent(IComputeEngineProtocolDataItem item)
        {
            if (item != null && _Items.ContainsKey(item) && _ItemEventRelation.ContainsKey(item))
            {
                item.GetDataCompleted += ComputeEngineGetDataCompleted;
                if (_ItemEventRelation.ContainsKey(item))
                {
                    item.GetDataCompleted -= _ItemEventRelation[item];
                    _ItemEventRelation.Remove(item);
                }
            }
        }

        /// <summary>
        /// Returns the first item mapped to the host, or null for a null or unmanaged host; with
        /// several items per host, which one is first follows dictionary order.
        /// </summary>
        public static IComputeEngineProtocolDataItem Find(IComputeEngineDataHost host)
        {
            if (host == null || !_Items.ContainsValue(host))
            {
                return null;
            }
            return _Items.First(i => i.Value.Equals(host)).Key;
        }

        /// <summary>
        /// Swaps the manager's completion handler for the caller's and records it, so Remove(item)
        /// and ResetGetDataCompletedEvent can detach it later. A second call overwrites the record,
        /// and only the newest replacement is tracked.
        /// </summary>
        public static void ReplaceGetDataCompletedEvent(IComputeEngineProtocolDataItem item,
                    EventHandler<ComputeEngineGetDataCompletedEventArgs> replacedEventHandle)
        {
            if (item != null && _Items.ContainsKey(item))
            {
                item.GetDataCompleted -= ComputeEngineGetDataCompleted;
                item.GetDataCompleted += replacedEventHandle;
                if (!_ItemEventRelation.ContainsKey(item))
                {
                    _ItemEventRelation.Add(item, replacedEventHandle);
                }
                else
                    _ItemEventRelation[item] = replacedEventHandle;
            }
        }

        /// <summary>
        /// The host must already be registered through Add(host), otherwise an ArgumentException is
        /// thrown before anything changes.
        /// </summary>
        public static void Add(IComputeEngineProtocolDataItem item, IComputeEngineDataHost host)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            if (host == null)
            {
                throw new ArgumentNullException("host");
            }
            if (!_Hosts.Contains(host))
            {
                throw new ArgumentException("The specified data host is not managed!");
            }
            _Items.Add(item, host);
            item.Changed += ComputeEngineDataItemChanged;
            item.GetDataCompleted += ComputeEngineGetDataCompleted;
            item.UnhandledError += ComputeEngineUnhandledError;
            // Requests data for the new item at once through the batched refresh path.
            RefreshComputeEngineData(item);
        }

        /// <summary>
        /// Returns false for a host that is not registered, and true after the host, all its items
        /// and its pending invalidation are removed.
        /// </summary>
        public static bool Remove(IComputeEngineDataHost host)
        {
            if (!_Hosts.Remove(host))
            {
                return false;
            }
            host.VisibleChanged -= ComputeEngineDataHostVisibleChanged;
            // The matching items are copied to a list first, because Remove(item) changes _Items
            // during the loop.
            List<IComputeEngineProtocolDataItem> items = _Items.Where(pair => object.ReferenceEquals(pair.Value, host)).Select(pair => pair.Key).ToList();
            foreach (IComputeEngineProtocolDataItem item in items)
            {
                Remove(item);
            }
            _InvalidHosts.Remove(host);
            // Detaching Synchronize only when the last host leaves mirrors how Add attaches it
            // once.
            if (_Hosts.Count == 0 && _IsSynchronizing)
            {
                _IsSynchronizing = false;
                if (KaluzaComputeEngine.Current != null)
                {
                    KaluzaComputeEngine.Current.Synchronize -= UpdateComputeEngineDefinitions;
                }
            }
            return true;
        }

        /// <summary>
        /// Detaches every handler the manager or a replacement attached, then clears the host's
        /// errors and queues a redraw so stale data disappears.
        /// </summary>
        public static bool Remove(IComputeEngineProtocolDataItem item)
        {
            if (item == null || !_Items.ContainsKey(item))
            {
                return false;
            }
            IComputeEngineDataHost host = _Items[item];
            _Items.Remove(item);
            _InvalidItems.Remove(item);
            item.Changed -= ComputeEngineDataItemChanged;
            item.GetDataCompleted -= ComputeEngineGetDataCompleted;
            item.UnhandledError -= ComputeEngineUnhandledError;
            EventHandler<ComputeEngineGetDataCompletedEventArgs> replacedEventHandle;
            if (_ItemEventRelation.TryGetValue(item, out replacedEventHandle))
            {
                item.GetDataCompleted -= replacedEventHandle;
                _ItemEventRelation.Remove(item);
            }
            host.ClearErrors();
            InvalidateData(host);

            return true;
        }
        #endregion

        #region private method
        /// <summary>
        /// Synchronize handler: disposed items are dropped before any host definitions are rebuilt.
        /// </summary>
        private static void UpdateComputeEngineDefinitions(object sender, EventArgs e)
        {
            PurgeDeletedItems();
            UpdateComputeEngineDefinitions();
        }

        private static void PurgeDeletedItems()
        {
            // The query is materialized with ToList because Remove changes the dictionary being
            // filtered.
            IEnumerable<IComputeEngineProtocolDataItem> deletedItems
                = _Items.Keys.Where(delegate(IComputeEngineProtocolDataItem item) { return item.IsDisposed; }).ToList();
            foreach (IComputeEngineProtocolDataItem invalidItem in deletedItems)
            {
                Remove(invalidItem);
            }
        }

        /// <summary>
        /// Rebuilds every host inside one engine transaction; the commit sits in finally, so the
        /// transaction closes even when a host update throws.
        /// </summary>
        public static void UpdateComputeEngineDefinitions()
        {
            KaluzaComputeEngine.BeginTransaction();
            try
            {
                foreach (IComputeEngineDataHost host in _Hosts)
                {
                    UpdateComputeEngineDataHost(host);
                }
            }
            finally
            {
                KaluzaComputeEngine.CommitTransaction();
            }
        }

        public static void UpdateComputeEngineDefinitions(IComputeEngineDataHost host)
        {
            KaluzaComputeEngine.BeginTransaction();
            try
            {
                UpdateComputeEngineDataHost(host);
            }
            finally
            {
                KaluzaComputeEngine.CommitTransaction();
            }
        }

        /// <summary>
        /// HasErrors is read before ClearErrors, because it decides later whether data is refetched
        /// and the host is redrawn. A host that is exporting or fully visible keeps its definitions
        /// when UpdateComputeEngineDefinitions returns true; in every other case, including an
        /// exception, they are deleted. The finally block still runs after the early return.
        /// </summary>
        private static void UpdateComputeEngineDataHost(IComputeEngineDataHost host)
        {
            bool invalidateData = host.HasErrors;
            try
            {
                host.ClearErrors();
                if (host.IsExport || (host.IsComputeEngineVisible && host.IsUserInterfaceVisible))
                {
                    if (host.UpdateComputeEngineDefinitions())
                    {
                        if (invalidateData)
                        {
                            RefreshComputeEngineData(host);
                        }
                        return;
                    }
                }
                SafeDeleteComputeEngineDefinitions(host);
            }
            catch (Exception ex)
            {
                SafeDeleteComputeEngineDefinitions(host);
                // The error goes to the host only after cleanup, so its definitions are already
                // gone when it handles the error.
                host.OnComputeEngineUnhandledError(ex);
            }
            finally
            {
                if (invalidateData && !host.IsExport)
                {
                    InvalidateData(host);
                }
            }
        }

        /// <summary>
        /// Any exception thrown while deleting is discarded, so both the normal path and the catch
        /// block above carry on.
        /// </summary>
        private static void SafeDeleteComputeEngineDefinitions(IComputeEngineDataHost host)
        {
            try
            {
                host.DeleteComputeEngineDefinitions();
            }
            catch (Exception)
            {
            }
        }

        private static void ComputeEngineDataItemChanged(object sender, EventArgs e)
        {
            IComputeEngineProtocolDataItem item = sender as IComputeEngineProtocolDataItem;
            if (item == null)
            {
                return;
            }
            RefreshComputeEngineData(item);
        }

        /// <summary>
        /// A repeat request for an item already pending returns early. Only a call that leaves
        /// exactly one item in the set goes on to run the batch; if others are already waiting, the
        /// new item just stays in the set.
        /// </summary>
        private static void RefreshComputeEngineData(IComputeEngineProtocolDataItem item)
        {
            //add to invalid collection.
            if (!_InvalidItems.Add(item)) { return; }

            if (_InvalidItems.Count > 1) { return; }

            List<IComputeEngineProtocolDataItem> invalidSyncItems = new List<IComputeEngineProtocolDataItem>();
            List<IComputeEngineProtocolDataItem> invalidAsyncItems = new List<IComputeEngineProtocolDataItem>();

            //get invalid items of sync or async.
            foreach (IComputeEngineProtocolDataItem invalidItem in _InvalidItems)
            {
                IComputeEngineDataHost host = _Items[invalidItem];
                // Items of hosts that report IsWaittingAsynResult go to the list run with the
                // blocking Invoke; all others go to the queued BeginInvoke list.
                if (host.IsWaittingAsynResult)
                    invalidSyncItems.Add(invalidItem);
                else
                {
                    invalidAsyncItems.Add(invalidItem);
                }
            }
            //synchronizing clear the invalid items, we need add new ones
            _InvalidItems.Clear();

            if (invalidSyncItems.Count > 0)
            {
                // Invoke runs the delegate and waits for it to finish, and the engine's Wait then
                // blocks further, so this branch returns only after these requests are handled.
                Dispatcher.CurrentDispatcher.Invoke(DispatcherPriority.Render,
                    new Action(delegate
                    {
                        //invoke all sync items to get new data.
                        foreach (IComputeEngineProtocolDataItem invalidItem in invalidSyncItems)
                        {
                            if (invalidItem.IsDisposed)
                            {
                                Remove(invalidItem);
                            }
                            else
                            {
                                IComputeEngineDataHost host = _Items[invalidItem];
                                if (host.IsExport ||
                                    (host.IsComputeEngineVisible && host.IsUserInterfaceVisible))
                                {
                                    invalidItem.GetDataAsync();
                                }
                            }
                        }
                    }));
                KaluzaComputeEngine.Current.Wait();
            }

            // BeginInvoke only queues the work, and items may be removed before it runs, which is
            // why this loop checks _Items before the lookup.
            if (invalidAsyncItems.Count > 0)
            {
                //invoke all async items to get new data.
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Render,
                    new Action(delegate
                    {
                        foreach (IComputeEngineProtocolDataItem invalidItem in invalidAsyncItems)
                        {
                            if (invalidItem.IsDisposed)
                            {
                                Remove(invalidItem);
                            }
                            else if (_Items.ContainsKey(invalidItem))
                            {
                                IComputeEngineDataHost host = _Items[invalidItem];
                                if (host.IsExport ||
                                    (host.IsComputeEngineVisible && host.IsUserInterfaceVisible))
                                {
                                    invalidItem.GetDataAsync();
                                }
                            }
                        }
                    }));
            }
        }

        private static void RefreshComputeEngineData(IComputeEngineDataHost host)
        {
            // A snapshot of _Items is enumerated, because the item overload can remove items
            // synchronously while this loop runs.
            foreach (KeyValuePair<IComputeEngineProtocolDataItem, IComputeEngineDataHost> pair in _Items.Where(pair => object.ReferenceEquals(pair.Value, host)).ToList())
            {
                RefreshComputeEngineData(pair.Key);
            }
        }

        /// <summary>
        /// Results for unmanaged items are ignored and disposed items are removed. A hidden host
        /// that is not exporting gets nothing, and an exporting host gets the result without a
        /// redraw.
        /// </summary>
        private static void ComputeEngineGetDataCompleted(object sender, ComputeEngineGetDataCompletedEventArgs e)
        {
            IComputeEngineProtocolDataItem item = sender as IComputeEngineProtocolDataItem;
            if (item == null || !_Items.ContainsKey(item))
            {
                return;
            }
            if (item.IsDisposed)
            {
                Remove(item);
                return;
            }
            IComputeEngineDataHost host = _Items[item];
            if (!host.IsExport && (!host.IsComputeEngineVisible || !host.IsUserInterfaceVisible))
            {
                return;
            }
            host.OnComputeEngineGetDataCompleted(e);
            if (!host.IsExport)
            {
                InvalidateData(host);
            }
        }

        private static void ComputeEngineUnhandledError(object sender, ComputeEngineUnhandledErrorEventArgs e)
        {
            IComputeEngineProtocolDataItem item = sender as IComputeEngineProtocolDataItem;
            if (item == null || !_Items.ContainsKey(item))
            {
                return;
            }
            // The error is marked handled for every managed item, even one that is then removed or
            // belongs to a hidden host.
            e.Handled = true;
            if (item.IsDisposed)
            {
                Remove(item);
                return;
            }
            IComputeEngineDataHost host = _Items[item];
            if (!host.IsExport && (!host.IsComputeEngineVisible || !host.IsUserInterfaceVisible))
            {
                return;
            }
            host.OnComputeEngineUnhandledError(e.Error);
        }

        /// <summary>
        /// A visibility change re-evaluates only that host, in its own transaction, creating or
        /// deleting its definitions.
        /// </summary>
        private static void ComputeEngineDataHostVisibleChanged(object sender, EventArgs e)
        {
            IComputeEngineDataHost host = sender as IComputeEngineDataHost;
            if (host == null || !_Hosts.Contains(host))
            {
                return;
            }
            UpdateComputeEngineDefinitions(host);
        }

        /// <summary>
        /// Coalesces redraws: if hosts A and B are invalidated before the dispatcher runs, one
        /// Normal-priority callback takes a copy of the set, clears it and calls InvalidateData on
        /// both. The copy lets hosts invalidated during the loop start a new batch.
        /// </summary>
        private static void InvalidateData(IComputeEngineDataHost host)
        {
            if (_InvalidHosts.Add(host) && _InvalidHosts.Count == 1)
            {
                Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal,
                    new Action(delegate
                        {
                            List<IComputeEngineDataHost> hosts = new List<IComputeEngineDataHost>(_InvalidHosts);
                            _InvalidHosts.Clear();
                            foreach (IComputeEngineDataHost invalidHost in hosts)
                            {
                                invalidHost.InvalidateData();
                            }
                        }));
            }
        }
        #endregion

    }
}
