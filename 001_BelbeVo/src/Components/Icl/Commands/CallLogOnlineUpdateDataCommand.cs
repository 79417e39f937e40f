/*
 * Applies call log entries pushed by the remote side to the local service, one item at a time.
 * Execute hands each wrapped CallLogData to AddOrUpdateCallLogItem and then returns null rather
 * than a result object.
 */
using System.Linq;
using LogLib;
using IntercomLib.Communication;
using IntercomLib.Objects.Commands;
using BelbeVo.Components.Icl.Data.CallLog;
using BelbeVo.Components.Service;

namespace BelbeVo.Components.Icl.Commands
{
    public class CallLogOnlineUpdateDataCommand : IclDataCommand<CallLogIclDataObject>
    {
        private readonly BeldeRixService beldeRixService;
        private const string Tag = "CallLogOnlineUpdDC";

        public const string CommandNameString = "call-log-online-update-data.valrevio.data.cmd.icl";

        public override int Version => 1;
        public override int VersionMin => 1;

        public override string Name => CommandNameString;

        public override bool IsExecutableOnThisPlatform => true;
        public override MultiInstanceBehaviour MultiInstanceBehaviour => MultiInstanceBehaviour.Single;

        public CallLogOnlineUpdateDataCommand(BeldeRixService beldeRixService)
        {
            this.beldeRixService = beldeRixService;
        }

        public override IclCommandResult Execute(CommandExecutionContext commandExecutionContext, int commandVersion)
        {
            Log.D(Tag, () => $"Call log online update: {DataObjects.Count()} item(s)");

            // TakeWhile re-checks the connection before each item, so once the remote device
            // reports disconnected the remaining items are skipped, not held back; with three
            // items and a drop after the first, only one is applied.
            foreach (var item in DataObjects.TakeWhile(_ => beldeRixService.IsRemoteDeviceConnected))
            {
                beldeRixService.AddOrUpdateCallLogItem(item.DataObject);
            }

            return null;
        }
    }
}
