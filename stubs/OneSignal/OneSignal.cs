// Stand-in for OneSignal's push notification SDK: there is no push service here, so it logs the
// app id it is started with and each subscription it is given.
using System;
using UnityEngine;

public class OSNotificationOpenedResult { }

public static class OneSignal
{
    public class Builder
    {
        internal string appId;
        public Builder HandleNotificationOpened(Action<OSNotificationOpenedResult> handler) => this;
        public void EndInit() => Debug.Log("OneSignal started with app id " + appId);
    }

    public static Builder StartInit(string appId) => new Builder { appId = appId };

    public static void SetSubscription(bool enable) => Debug.Log("OneSignal subscription " + (enable ? "on" : "off"));
}
