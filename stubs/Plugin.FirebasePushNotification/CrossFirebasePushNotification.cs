// Stand-in for Plugin.FirebasePushNotification (not served here): the push events, raised by the platform.
using System;
using System.Collections.Generic;

namespace Plugin.FirebasePushNotification
{
    public delegate void FirebasePushNotificationDataEventHandler(object source, FirebasePushNotificationDataEventArgs e);
    public delegate void FirebasePushNotificationResponseEventHandler(object source, FirebasePushNotificationResponseEventArgs e);

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) => Data = data;
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) => Data = data;
        public IDictionary<string, object> Data { get; }
    }

    public interface IFirebasePushNotification
    {
        event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        event FirebasePushNotificationResponseEventHandler OnNotificationOpened;
        void RaiseNotificationReceived(IDictionary<string, object> data);
        void RaiseNotificationOpened(IDictionary<string, object> data);
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; internal set; } = new FirebasePushNotificationManager();
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        public event FirebasePushNotificationDataEventHandler OnNotificationReceived;
        public event FirebasePushNotificationResponseEventHandler OnNotificationOpened;

        /// <summary>
        /// In the library, Initialize takes platform arguments and sets up Firebase messaging. This
        /// stub takes none and only replaces Current with a fresh manager, so handlers attached
        /// earlier are lost.
        /// </summary>
        public static void Initialize() => CrossFirebasePushNotification.Current = new FirebasePushNotificationManager();

        public void RaiseNotificationReceived(IDictionary<string, object> data) =>
            OnNotificationReceived?.Invoke(this, new FirebasePushNotificationDataEventArgs(data));
        public void RaiseNotificationOpened(IDictionary<string, object> data) =>
            OnNotificationOpened?.Invoke(this, new FirebasePushNotificationResponseEventArgs(data));
    }
}
