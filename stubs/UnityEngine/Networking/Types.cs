// Stand-in for Unity's UNET (UnityEngine.Networking): one process is server and client.
namespace UnityEngine.Networking.Types
{
    public enum NetworkID : ulong
    {
        Invalid = ulong.MaxValue
    }

    public enum NodeID : ushort
    {
        Invalid = 0
    }
}
