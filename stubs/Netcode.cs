// Stand-in for Netcode for GameObjects (Unity.Netcode): one process is the host; a remote client is only an id,
// and an RPC is a plain call.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Unity.Netcode
{
    public class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        public static NetworkManager Singleton { get; private set; }
        public ulong LocalClientId { get; private set; }
        public bool IsServer { get; private set; }
        public event Action<ulong> OnClientConnectedCallback;
        public event Action<ulong> OnClientDisconnectCallback;
        private readonly List<ulong> m_ConnectedClientsIds = new List<ulong>();
        private ulong m_NextClientId = ServerClientId;

        public NetworkManager()
        {
            Singleton = this;
        }

        public IReadOnlyList<ulong> ConnectedClientsIds => m_ConnectedClientsIds;

        /// <summary>
        /// Unlike Netcode, no transport is started here: the host is only registered as client 0
        /// through ConnectClient.
        /// </summary>
        public bool StartHost()
        {
            IsServer = true;
            LocalClientId = ConnectClient();
            return true;
        }

        // A client joining through the transport.
        public ulong ConnectClient()
        {
            ulong clientId = m_NextClientId++;
            m_ConnectedClientsIds.Add(clientId);
            OnClientConnectedCallback?.Invoke(clientId);
            return clientId;
        }

        public void DisconnectClient(ulong clientId)
        {
            if (m_ConnectedClientsIds.Remove(clientId))
            {
                OnClientDisconnectCallback?.Invoke(clientId);
            }
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Fixed to the server id in this stub, unlike Netcode, where it is the owning client of
        /// the NetworkObject, so IsOwner is true only on the host.
        /// </summary>
        public ulong OwnerClientId => NetworkManager.ServerClientId;
        public bool IsOwner => OwnerClientId == NetworkManager.Singleton.LocalClientId;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ClientRpcAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ServerRpcAttribute : Attribute
    {
        /// <summary>
        /// Never checked here, unlike Netcode, which with it set rejects server RPCs from clients
        /// that do not own the object.
        /// </summary>
        public bool RequireOwnership = true;
    }

    public interface INetworkSerializable
    {
        void NetworkSerialize<T>(BufferSerializer<T> serializer) where T : IReaderWriter;
    }

    public interface IReaderWriter
    {
        void SerializeValue(ref int value);
        void SerializeValue(ref int[] value);
        void SerializeValue(ref bool value);
    }

    public readonly struct BufferSerializer<T> where T : IReaderWriter
    {
        private readonly T m_Implementation;

        public BufferSerializer(T implementation)
        {
            m_Implementation = implementation;
        }

        public void SerializeValue(ref int value) => m_Implementation.SerializeValue(ref value);
        public void SerializeValue(ref int[] value) => m_Implementation.SerializeValue(ref value);
        public void SerializeValue(ref bool value) => m_Implementation.SerializeValue(ref value);
    }

    // Writes values to a byte buffer, then, after StartReading, reads them back in the same order.
    public class ByteBuffer : IReaderWriter
    {
        private readonly MemoryStream m_Stream = new MemoryStream();
        private BinaryReader m_Reader;

        public void StartReading()
        {
            m_Stream.Position = 0;
            m_Reader = new BinaryReader(m_Stream);
        }

        public void SerializeValue(ref int value)
        {
            if (m_Reader != null)
            {
                value = m_Reader.ReadInt32();
            }
            else
            {
                new BinaryWriter(m_Stream).Write(value);
            }
        }

        public void SerializeValue(ref bool value)
        {
            if (m_Reader != null)
            {
                value = m_Reader.ReadBoolean();
            }
            else
            {
                new BinaryWriter(m_Stream).Write(value);
            }
        }

        public void SerializeValue(ref int[] value)
        {
            int length = value?.Length ?? 0;
            SerializeValue(ref length);
            if (m_Reader != null)
            {
                value = new int[length];
            }
            for (int i = 0; i < length; i++)
            {
                SerializeValue(ref value[i]);
            }
        }
    }
}

// Unity.Collections: OptionsCount names the namespace and uses none of its types.
namespace Unity.Collections
{
    internal static class Namespace
    {
    }
}
