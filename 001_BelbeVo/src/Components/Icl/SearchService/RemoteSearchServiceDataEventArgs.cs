/*
 * Immutable event payload for one accepted chunk of search data. It records the session id it
 * belonged to and whether it closes the current batch, all set once in the constructor.
 */
using System;

namespace BelbeVo.Components.Icl.SearchService
{
    public class RemoteSearchServiceDataEventArgs<TServiceData> : EventArgs where TServiceData : class
    {
        public TServiceData Data { get; }
        public bool IsLastInBatch { get; }
        public string SearchSessionGuid { get; }

        public RemoteSearchServiceDataEventArgs(string searchSessionGuid, TServiceData data, bool isLastInBatch)
        {
            this.SearchSessionGuid = searchSessionGuid;
            this.Data = data;
            this.IsLastInBatch = isLastInBatch;
        }
    }
}
