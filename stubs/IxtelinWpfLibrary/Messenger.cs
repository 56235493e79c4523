// Stand-ins for Ixtelin.WPF.Library's messenger and notification message; the served MVVM Light
// messenger does the registering and sending.
namespace Ixtelin.WPF.Library.MVVM.Messaging
{
    public class Messenger : GalaSoft.MvvmLight.Messaging.Messenger
    {
        public static new Messenger Default { get; } = new Messenger();
    }

    public class NotificationMessage<T> : GalaSoft.MvvmLight.Messaging.NotificationMessage<T>
    {
        public NotificationMessage(T content, string notification = null)
            : base(content, notification)
        {
        }
    }
}
