// Stand-in for the engine's networking: the example runs as the host, so it is the server and
// owns every object, and a client RPC runs where it is called.
using System;

namespace Unity.Netcode
{
    public class NetworkBehaviour : UnityEngine.MonoBehaviour
    {
        public bool IsServer => true;
        public bool IsOwner => true;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }
}
