using UnityEngine;

/// <summary>
/// The device's identifiers for analytics, attribution and support mails. The device id comes from
/// the project's id producer (SystemInfo's id, the same on every start on this device). No ad SDK
/// is built in, so the advertising id is empty, as on a device that has none.
/// </summary>
public class UniqueIdentifiers
{
    public static readonly UniqueIdentifiers Inst = new UniqueIdentifiers();

    private readonly IUniqueIDProducer producer = new DefaultUniqueIDProducer();

    public string GetDeviceID()
    {
        return producer.GetDeviceID();
    }

    /// <summary>
    /// Callers leave an empty id out (DDNAManager.AddUserIDs) or send it as it is (send_device_info).
    /// </summary>
    public string GetAdvertisingID()
    {
        return string.Empty;
    }
}
