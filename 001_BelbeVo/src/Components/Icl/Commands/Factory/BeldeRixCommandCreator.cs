/*
 * Builds command objects from their wire names. Create maps each known name to a fresh instance.
 * The data commands and the log message command receive the BeldeRixService given to this creator,
 * while plain request commands are built with no arguments. An unknown name yields null.
 */
using BelbeVo.Components.Service;
using IntercomLib.Objects;
using IntercomLib.Objects.Factory;

namespace BelbeVo.Components.Icl.Commands.Factory
{
    public class BeldeRixCommandCreator : IIclObjectCreator
    {
        private readonly BeldeRixService _beldeRixService;

        public BeldeRixCommandCreator(BeldeRixService beldeRixService)
        {
            _beldeRixService = beldeRixService;
        }

        /// <summary>
        /// Each call returns a new object, so no command instance is shared between calls.
        /// </summary>
        public IclObject Create(string iclObjectName)
        {
            // The case labels are the commands' CommandNameString constants. C# rejects duplicate
            // case labels, so two commands cannot share one name in this switch.
            switch (iclObjectName)
            {
                case ConversationsUpdateRequestCommand.CommandNameString:
                    return new ConversationsUpdateRequestCommand();

                case ConversationMessagesUpdateRequestCommand.CommandNameString:
                    return new ConversationMessagesUpdateRequestCommand();

                case SendSmsCommand.CommandNameString:
                    return new SendSmsCommand();

                case SearchContactsRequestCommand.CommandNameString:
                    return new SearchContactsRequestCommand();

                case SearchContactGroupsRequestCommand.CommandNameString:
                    return new SearchContactGroupsRequestCommand();

                case SearchContactGroupMembersRequestCommand.CommandNameString:
                    return new SearchContactGroupMembersRequestCommand();

                case CallNumberCommand.CommandNameString:
                    return new CallNumberCommand();

                case CallLogUpdateRequestCommand.CommandNameString:
                    return new CallLogUpdateRequestCommand();

                // Unlike the other commands before the data section, this one is built with the
                // service.
                case LogMessageCommand.CommandNameString:
                    return new LogMessageCommand(_beldeRixService);

                // Commands with data:

                case ConversationsUpdateRequestDataCommand.CommandNameString:
                    // Every data command gets the same service instance this creator holds, so all
                    // commands created here work against one service.
                    return new ConversationsUpdateRequestDataCommand(_beldeRixService);

                case ConversationMessagesUpdateRequestDataCommand.CommandNameString:
                    return new ConversationMessagesUpdateRequestDataCommand(_beldeRixService);

                case ConversationMessageOnlineUpdateDataCommand.CommandNameString:
                    return new ConversationMessageOnlineUpdateDataCommand(_beldeRixService);

                case SearchContactsRequestDataCommand.CommandNameString:
                    return new SearchContactsRequestDataCommand(_beldeRixService);

                case SearchContactGroupsRequestDataCommand.CommandNameString:
                    return new SearchContactGroupsRequestDataCommand(_beldeRixService);

                case SearchContactGroupMembersRequestDataCommand.CommandNameString:
                    return new SearchContactGroupMembersRequestDataCommand(_beldeRixService);

                case CallLogUpdateRequestDataCommand.CommandNameString:
                    return new CallLogUpdateRequestDataCommand(_beldeRixService);

                case CallLogOnlineUpdateDataCommand.CommandNameString:
                    return new CallLogOnlineUpdateDataCommand(_beldeRixService);

                // Sits among the data commands but, like the plain requests, takes no service.
                case SearchConversationsRequestCommand.CommandNameString:
                    return new SearchConversationsRequestCommand();

                case SearchConversationsRequestDataCommand.CommandNameString:
                    return new SearchConversationsRequestDataCommand(_beldeRixService);

                // Unrecognised names return null instead of throwing, so the caller decides what
                // to do with them.
                default:
                    return null;
            }
        }
    }
}
