// Stand-in for the deltaDNA analytics SDK (DeltaDNA): plain push notifications; registering does nothing and no event is raised.
using System;
using UnityEngine;

namespace DeltaDNA
{
    public class AndroidNotifications : MonoBehaviour
    {
        public event Action<string> OnDidRegisterForPushNotifications
        {
            add { }
            remove { }
        }

        public event Action<string> OnDidFailToRegisterForPushNotifications
        {
            add { }
            remove { }
        }

        public void RegisterForPushNotifications()
        {
        }
    }

    public class IosNotifications : MonoBehaviour
    {
    }
}
