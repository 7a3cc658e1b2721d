/*
 * On Start, sets up OneSignal push notifications and registers a handler for opened notifications,
 * whose body is empty.
 */
using UnityEngine;

public class OneSignalManager : MonoBehaviour {

    // Use this for initialization
    void Start () {
        OneSignal.StartInit("YOUR_ONESIGNAL_APP_ID").HandleNotificationOpened(HandleNotificationOpened).EndInit();
    }

    static void HandleNotificationOpened(OSNotificationOpenedResult result)
    {
    }
}
