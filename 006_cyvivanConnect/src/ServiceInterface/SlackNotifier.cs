/*
 * Formats a notification as a markdown chat message and posts it as JSON to a fixed webhook
 * endpoint, synchronously, on each call.
 */
using System;
using ServiceStack;

namespace cyvivan.Connect.ServiceInterface
{
    public class SlackNotifier : INotificationProcessor
    {
        private const string ENDPOINT = "http://chat.example/hooks/YOUR_HOOK_ID";

        public void HandleNotification(INotification message)
        {
            var sMessage = new SlackMessage
                           {
                               text =
                                   $"{DateTime.Now}: *{message.Header}*{Environment.NewLine}{StringHelper.Truncate(message.Body, 200, true)}",
                               username = "cyvivan.Connect.Webservice",
                               channel = "#cyvivan-connect",
                               icon_url = "http://www.company.example/images/logo.png",
                               mrkdwn = true,
                          };

            // Errors from the POST are not caught here and reach the caller.
            ENDPOINT.PostJsonToUrl(sMessage);
        }

        /// <summary>
        /// Lower-case property names become the JSON field names unchanged.
        /// </summary>
        public class SlackMessage
        {
            public string text { get; set; }
            public string username { get; set; }
            public string icon_url { get; set; }
            public bool mrkdwn { get; set; }
            public string channel { get; set; }
        }
    }
}
