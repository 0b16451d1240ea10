/*
 * Sets up badge notifications and remote push registration through the VoxelBusters NativePlugins
 * notification service as soon as an instance is constructed. It then logs the resulting device
 * token, any registration error and each received notification. The constructor stores the new
 * object in a static field, so GetInstance returns the most recently constructed controller, or
 * null if none has been made. Every construction subscribes another pair of handlers to the static
 * service events.
 */
using UnityEngine;
using VoxelBusters.NativePlugins;

public class NPPushNotificationController {

    private static NPPushNotificationController instance;

    public NPPushNotificationController() {

        instance = this;

        init();
    }

    public static NPPushNotificationController GetInstance() {

        return instance;
    }

    private void init() {

        Debug.Log ("NPPushNotificationController.init");

        NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Badge);

        NPBinding.NotificationService.RegisterForRemoteNotifications ();

        // register receiver

        NotificationService.DidFinishRegisterForRemoteNotificationEvent += DidFinishRegisterForRemoteNotificationEvent;

        NotificationService.DidReceiveRemoteNotificationEvent += DidReceiveRemoteNotificationEvent;
    }

    private void DidReceiveRemoteNotificationEvent (CrossPlatformNotification _notification)
    {
        Debug.Log ("NPPushNotificationController.DidReceiveRemoteNotificationEvent Received DidReceiveRemoteNotificationEvent : " + _notification.ToString());

    }

    private void DidFinishRegisterForRemoteNotificationEvent (string _deviceToken, string _error)
    {
        // A null or empty error string is treated as successful registration, and only then is the
        // token logged.
        if (string.IsNullOrEmpty(_error))
        {
            Debug.Log ("NPPushNotificationController.DidFinishRegisterForRemoteNotificationEvent Device Token : " + _deviceToken);

        }else{

            Debug.Log ("NPPushNotificationController.DidFinishRegisterForRemoteNotificationEvent Error in registering for remote notifications : " + _error);

        }
    }
}
