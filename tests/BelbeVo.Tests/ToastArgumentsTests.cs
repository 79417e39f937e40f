/*
 * Checks the toast builder's launch arguments and its privacy levels. Parameters added to the
 * builder are parsed back from the built toast's Launch string and read as typed values, while
 * malformed or missing ids read as null. Each notification level chooses between the real name and
 * content and the placeholder strings given to the constructor.
 */
using BelbeVo.Components.System.Notifications;
using BelbeVo.UI.Windows.Options;
using Microsoft.QueryStringDotNET;
using Xunit;

namespace BelbeVo.Tests
{
    /// <summary>
    /// The toast a new message raises carries the conversation to open; the activation handler
    /// reads it back through QueryStringExtensions.
    /// </summary>
    public class ToastArgumentsTests
    {
        [Fact]
        public void ArgumentsWrittenByTheBuilderParseBackToTheSameValues()
        {
            var builder = new NameContentActionToastNotificationBuilder("hidden name", "hidden content");
            builder.SetName("Alice");
            builder.SetContent("Hi");
            builder.AddParameter(ToastNotificationParameterCodes.Action, "show-conversation");
            // 4000000000 is above int.MaxValue and 9000000000 is above uint.MaxValue, so the round
            // trip shows that neither value is narrowed.
            builder.AddParameter(ToastNotificationParameterCodes.RegisteredDeviceId, 4000000000u);
            builder.AddParameter(ToastNotificationParameterCodes.Id, 9000000000L);

            // The Launch string carries the parameters in query string form, which
            // QueryString.Parse splits back into keys and values.
            var query = QueryString.Parse(builder.Build(MessageNotificationLevel.NameContentAction).GetToast().Launch);

            Assert.True(query.TryGetValue(ToastNotificationParameterCodes.Action, out var action));
            Assert.Equal("show-conversation", action);
            Assert.Equal(4000000000u, query.GetValueAsUint(ToastNotificationParameterCodes.RegisteredDeviceId));
            Assert.Equal(9000000000L, query.GetValueAsLong(ToastNotificationParameterCodes.Id));
        }

        [Fact]
        public void MissingOrMalformedIdsReadAsNull()
        {
            // A message whose conversation is not found gets id -1; the device id is never negative.
            var query = QueryString.Parse("action=show-conversation;rdId=-1;id=x");

            // -1 is out of range for uint, "x" is not a number and "missing" is absent; each one
            // reads as null instead of throwing.
            Assert.Null(query.GetValueAsUint("rdId"));
            Assert.Null(query.GetValueAsLong("id"));
            Assert.Null(query.GetValueAsLong("missing"));
        }

        [Theory]
        [InlineData(MessageNotificationLevel.NameContentAction, "Alice", "Hi")]
        [InlineData(MessageNotificationLevel.NameOnly, "Alice", "hidden content")]
        [InlineData(MessageNotificationLevel.NoContent, "hidden name", "hidden content")]
        public void TheLevelChosenInOptionsHidesNameAndContent(MessageNotificationLevel level, string name, string content)
        {
            // The constructor's strings are the placeholders shown when a level hides the name or
            // content: NameOnly keeps only the name, and NoContent hides both.
            var builder = new NameContentActionToastNotificationBuilder("hidden name", "hidden content");
            builder.SetName("Alice");
            builder.SetContent("Hi");

            // Build applies the level to the name and content that were set, so the same builder
            // yields different texts per level.
            var notification = builder.Build(level);

            Assert.Equal(name, notification.Name);
            Assert.Equal(content, notification.Content);
        }
    }
}
