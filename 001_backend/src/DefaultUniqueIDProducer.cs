/*
 * Supplies identifiers through IUniqueIDProducer: Unity's device identifier, a fixed placeholder
 * advertising ID, and no platform ID, which logs a warning and throws NotSupportedException.
 */
using UnityEngine;
using System;

public class DefaultUniqueIDProducer: IUniqueIDProducer
{
    public string GetDeviceID()
    {
        return SystemInfo.deviceUniqueIdentifier;
    }

    public string GetAdvertisingID()
    {
        return "FakeAdvertisingIDForEditor";
    }

    public string GetPlatformID()
    {
        Debug.LogWarning("DefaultUniqueIDProducer.GetPlatformID | Consider not invoking this method when in the editor");
        throw new NotSupportedException();
    }
}
