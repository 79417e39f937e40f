/*
 * Receives a batch of call log entries answering an update request and feeds them to the service
 * in bulk. Execute first drops the whole batch when the provider already has a search session
 * whose id differs from this command's. Each item then goes to AddOrUpdateCallLogItemFromBulk,
 * flagged as final only when it is the last item of the last batch. The loop stops early if the
 * remote device disconnects.
 */
using System.Linq;
using LogLib;
using IntercomLib.Communication;
using IntercomLib.Objects.Commands;
using BelbeVo.Components.Data.CallLog;
using BelbeVo.Components.Icl.Data.CallLog;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
    public class CallLogUpdateRequestDataCommand : 
        SearchRequestDataCommand<CallLogIclDataObject, CallLogData>
    {
        private const string Tag = "CallLogUpdReqDC";

        public const string CommandNameString = "call-log-update-request-data.valrevio.data.cmd.icl";

        public override int Version => 1;
        public override int VersionMin => 1;

        public override string Name => CommandNameString;

        public override bool IsExecutableOnThisPlatform => true;
        public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Queue;

        public CallLogUpdateRequestDataCommand(BeldeRixService beldeRixService) : base(beldeRixService)
        {
        }

        public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            Log.D(Tag, () => $"Call log update: {DataObjects.Count()} item(s)");

            // A null provider session id accepts any batch; only a set, differing id rejects it.
            if (BeldeRixService.CallLogDataViewModelProvider.SearchSessionGuid != null && 
                !BeldeRixService.CallLogDataViewModelProvider.SearchSessionGuid.Equals(SearchSessionGuid))
            {
                return null;
            }

            // Counts down so the last item can be recognised: with 3 items and IsLastInBatch true,
            // the counter reads 3, 2, 1 and only the third call passes true.
            int dataObjectsCount = DataObjects.Count();
            // If the connection drops mid-batch, the remaining items, and with them the final
            // flag, are never passed on.
            foreach (var item in DataObjects.TakeWhile(_ => BeldeRixService.IsRemoteDeviceConnected))
            {
                BeldeRixService.AddOrUpdateCallLogItemFromBulk(item.DataObject, IsLastInBatch && dataObjectsCount == 1);
                dataObjectsCount--;
            }

            return null;
        }
    }
}
