/*
 * Builds command result objects from their result names, alongside the command creator. The
 * message update, contact search, contact group, group member and conversation search results
 * receive the BeldeRixService given to this creator. The conversations update, send SMS and call
 * log results take no arguments. Any other name yields null.
 */
using BelbeVo.Components.Service;
using IntercomLib.Objects;
using IntercomLib.Objects.Factory;

namespace BelbeVo.Components.Icl.Commands.Factory
{
    public class BeldeRixCommandResultCreator : IIclObjectCreator
    {
        private readonly BeldeRixService _beldeRixService;

        public BeldeRixCommandResultCreator(BeldeRixService beldeRixService)
        {
            _beldeRixService = beldeRixService;
        }

        public IclObject Create(string iclObjectName)
        {
            switch (iclObjectName)
            {
                // Each call returns a new result object.
                case ConversationsUpdateRequestCommandResult.CommandResultNameString:
                    return new ConversationsUpdateRequestCommandResult();

                case ConversationMessagesUpdateRequestCommandResult.CommandResultNameString:
                    // Built with the service, unlike the conversations update result above.
                    return new ConversationMessagesUpdateRequestCommandResult(_beldeRixService);

                case SendSmsCommandResult.CommandResultNameString:
                    return new SendSmsCommandResult();

                case SearchContactsRequestCommandResult.CommandResultNameString:
                    return new SearchContactsRequestCommandResult(_beldeRixService);

                case SearchContactGroupsRequestCommandResult.CommandResultNameString:
                    return new SearchContactGroupsRequestCommandResult(_beldeRixService);

                case SearchContactGroupMembersRequestCommandResult.CommandResultNameString:
                    return new SearchContactGroupMembersRequestCommandResult(_beldeRixService);

                case CallLogUpdateRequestCommandResult.CommandResultNameString:
                    return new CallLogUpdateRequestCommandResult();

                case SearchConversationsRequestCommandResult.CommandResultNameString:
                    return new SearchConversationsRequestCommandResult(_beldeRixService);

                // Null for unknown names, as in the command creator.
                default:
                    return null;
            }
        }
    }
}
