/*
 * Collects a name, content and activation parameters into one NameContentActionToastNotification,
 * then hides the name and/or content according to the message notification level. The builder
 * holds a single data object: setters and AddParameter write into it, and Build masks it and
 * returns that same instance. The notification's GetToast then turns the data into two lines of
 * toast text. When parameters exist, it also adds a query-string activation argument that the
 * activation handler reads back.
 */
using System.Collections.Generic;
using System.Linq;
using BelbeVo.Components.Wpf.Resources;
using BelbeVo.UI.Windows.Options;
using Microsoft.QueryStringDotNET;
using Microsoft.Toolkit.Uwp.Notifications;

namespace BelbeVo.Components.System.Notifications
{
    public class NameContentActionToastNotificationBuilder
    {
        private readonly string _hiddenNamePlaceHolder;
        private readonly string _hiddenContentPlaceHolder;
        /// <summary>
        /// Created once per builder, so each Build call returns this same object. Masking
        /// overwrites the stored name or content, and setters called after Build change a
        /// notification that has already been returned.
        /// </summary>
        private readonly NameContentActionToastNotification _notificationData;

        public NameContentActionToastNotificationBuilder(string hiddenNamePlaceHolder, string hiddenContentPlaceHolder)
        {
            _hiddenNamePlaceHolder = hiddenNamePlaceHolder;
            _hiddenContentPlaceHolder = hiddenContentPlaceHolder;
            _notificationData = new NameContentActionToastNotification();
        }

        public NameContentActionToastNotification Build(MessageNotificationLevel notificationLevel)
        {
            // NameContentAction keeps both fields, and NameOnly keeps only the name. Any other
            // level replaces both fields with the placeholders. For example, NameOnly with name
            // "X" and content "Y" yields Name "X" and Content set to the hidden-content
            // placeholder.
            if(notificationLevel != MessageNotificationLevel.NameContentAction
                && notificationLevel != MessageNotificationLevel.NameOnly)
            {
                _notificationData.Name = _hiddenNamePlaceHolder;
            }

            if(notificationLevel != MessageNotificationLevel.NameContentAction)
            {
                _notificationData.Content = _hiddenContentPlaceHolder;
            }

            return _notificationData;
        }

        public void SetName(string name)
        {
            _notificationData.Name = name;
        }

        public void SetContent(string content)
        {
            _notificationData.Content = content;
        }

        /// <summary>
        /// Parameters are stored with Dictionary.Add, so adding the same name twice throws
        /// ArgumentException.
        /// </summary>
        public void AddParameter(string name, string value)
        {
            _notificationData.AddParameter(name, value);
        }

        /// <summary>
        /// Numbers are stored as their ToString text. The activation handler parses them back with
        /// GetValueAsLong and GetValueAsUint.
        /// </summary>
        public void AddParameter(string name, long value)
        {
            _notificationData.AddParameter(name, value.ToString());
        }

        public void AddParameter(string name, uint value)
        {
            _notificationData.AddParameter(name, value.ToString());
        }
    }

    public class NameContentActionToastNotification : IToastNotification
    {
        private readonly Dictionary<string, string> _parameters = new();

        public string Name { get; internal set; }

        public string Content { get; internal set; }

        /// <summary>
        /// Builds a new list on each read, so changing the returned list does not touch the stored
        /// parameters.
        /// </summary>
        public List<(string, string)> Parameters => _parameters.Select(x => (x.Key, x.Value)).ToList();

        public void AddParameter(string name, string value)
        {
            _parameters.Add(name, value);
        }

        public ToastContent GetToast()
        {
            var toastNotificationBuilder = new ToastContentBuilder();

            // A null Name or Content falls back to the localized "unknown" text, so the toast
            // always has both lines.
            toastNotificationBuilder.AddText(Name ?? StringResources.Get("ToastNotifications-Unknown"));
            toastNotificationBuilder.AddText(Content ?? StringResources.Get("ToastNotifications-Unknown"));
            // Without parameters, the toast gets no activation argument, and the activation
            // handler returns right after showing the main window.
            if (!_parameters.Any())
            {
                return toastNotificationBuilder.Content;
            }

            var queryString = new QueryString();
            foreach (var parameter in _parameters)
            {
                queryString.Add(parameter.Key, parameter.Value);
            }

            // The query string becomes the activation argument that the activation handler in
            // ToastNotificationHandler parses back, for example
            // "action=show-conversation;rdId=2;id=15".
            toastNotificationBuilder.AddToastActivationInfo(queryString.ToString(), ToastActivationType.Foreground);
            return toastNotificationBuilder.Content;
        }
    }
}
