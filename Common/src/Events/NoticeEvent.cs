/*
 * Prism event that broadcasts a plain text notice to its subscribers.
 */
using Prism.Events;

namespace Common.Events
{
    public class NoticeEvent : PubSubEvent<NoticeEventArgs>
    {
    }

    public class NoticeEventArgs
    {
        public NoticeEventArgs(string content)
        {
            Content = content;
        }

        public string Content { get; }
    }
}
