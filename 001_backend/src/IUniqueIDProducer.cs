/// <summary>
/// Gives the ids that tell this device and its platform apart.
/// </summary>
public interface IUniqueIDProducer
{
    string GetDeviceID();
    string GetAdvertisingID();
    string GetPlatformID();
}
