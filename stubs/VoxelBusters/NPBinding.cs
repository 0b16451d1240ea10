// Stand-in for VoxelBusters Cross Platform Native Plugins (NPBinding): plain; its services are components on one object "NPBinding" made on first use.
using UnityEngine;

public class NPBinding : MonoBehaviour
{
    private static NPBinding instance;

    public static VoxelBusters.NativePlugins.NotificationService NotificationService
    {
        get { return Service<VoxelBusters.NativePlugins.NotificationService>(); }
    }

    public static VoxelBusters.NativePlugins.Utility Utility
    {
        get { return Service<VoxelBusters.NativePlugins.Utility>(); }
    }

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
    }

    private static T Service<T>() where T : Component
    {
        if (instance == null)
        {
            GameObject go = new GameObject(typeof(NPBinding).ToString());
            DontDestroyOnLoad(go);
            instance = go.AddComponent<NPBinding>();
        }
        T service = instance.GetComponent<T>();
        if (service == null)
        {
            service = instance.gameObject.AddComponent<T>();
        }
        return service;
    }
}
