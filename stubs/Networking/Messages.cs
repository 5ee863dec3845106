// Stand-in for the game engine's built-in networking (UnityEngine.Networking): the binary writer and
// reader, messages and their delivery. Written from the game scripts' calls; one process, no sockets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking {
    public delegate void NetworkMessageDelegate(NetworkMessage netMsg);

    public class Channels {
        public const int DefaultReliable = 0;
        public const int DefaultUnreliable = 1;
    }

    public class MessageBase {
        public virtual void Serialize(NetworkWriter writer) { }
        public virtual void Deserialize(NetworkReader reader) { }
    }

    public class NetworkMessage {
        /// <summary>
        /// The sender's connection, as the receiver sees it.
        /// </summary>
        public NetworkConnection conn;
        public NetworkReader reader;

        public TMsg ReadMessage<TMsg>() where TMsg : MessageBase, new() {
            TMsg msg = new TMsg();
            msg.Deserialize(reader);
            return msg;
        }
    }

    public class NetworkWriter {
        readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;

        public NetworkWriter() { writer = new BinaryWriter(stream, Encoding.UTF8); }

        public void Write(bool value) { writer.Write(value); }
        public void Write(short value) { writer.Write(value); }
        public void Write(int value) { writer.Write(value); }
        public void Write(float value) { writer.Write(value); }
        /// <summary>
        /// The length prefix is BinaryWriter's seven-bit count, while Unity's writer puts a
        /// two-byte length before the UTF-8 bytes.
        /// </summary>
        public void Write(string value) { writer.Write(value ?? ""); }
        public void Write(NetworkInstanceId value) { WritePackedUInt32(value.Value); }

        public void Write(Vector3 value) {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public void Write(Quaternion value) {
            Write(value.x);
            Write(value.y);
            Write(value.z);
            Write(value.w);
        }

        /// <summary>
        /// Seven bits a byte, low first; the high bit says more follow.
        /// </summary>
        public void WritePackedUInt32(uint value) {
            // These are plain base-128 groups, while Unity's writer packs by value ranges, with
            // one byte for values up to 240, so the bytes differ from Unity's.
            while (value >= 0x80) {
                writer.Write((byte)(value | 0x80));
                value >>= 7;
            }
            writer.Write((byte)value);
        }

        public byte[] ToArray() { return stream.ToArray(); }
    }

    /// <summary>
    /// Reading past the end throws.
    /// </summary>
    public class NetworkReader {
        readonly BinaryReader reader;

        public NetworkReader(byte[] buffer) { reader = new BinaryReader(new MemoryStream(buffer), Encoding.UTF8); }

        public uint Length { get { return (uint)reader.BaseStream.Length; } }
        public uint Position { get { return (uint)reader.BaseStream.Position; } }

        public bool ReadBoolean() { return reader.ReadBoolean(); }
        public short ReadInt16() { return reader.ReadInt16(); }
        public int ReadInt32() { return reader.ReadInt32(); }
        public float ReadSingle() { return reader.ReadSingle(); }
        public string ReadString() { return reader.ReadString(); }
        public Vector3 ReadVector3() { return new Vector3(ReadSingle(), ReadSingle(), ReadSingle()); }
        public Quaternion ReadQuaternion() { return new Quaternion(ReadSingle(), ReadSingle(), ReadSingle(), ReadSingle()); }
        public NetworkInstanceId ReadNetworkId() { return new NetworkInstanceId(ReadPackedUInt32()); }

        public uint ReadPackedUInt32() {
            uint value = 0;
            for (int shift = 0; shift < 35; shift += 7) {
                byte b = reader.ReadByte();
                value |= (uint)(b & 0x7f) << shift;
                if (b < 0x80) return value;
            }
            throw new IOException("Packed value too long.");
        }
    }

    public class NetworkConnection {
        public int connectionId;
        public List<PlayerController> playerControllers = new List<PlayerController>();
        internal NetworkConnection peer;
        internal Dictionary<short, NetworkMessageDelegate> handlers;

        internal static readonly Queue<(NetworkConnection to, short type, byte[] data)> queue = new Queue<(NetworkConnection, short, byte[])>();

        public bool isConnected { get { return peer != null; } }

        public bool Send(short msgType, MessageBase msg) { return SendByChannel(msgType, msg, Channels.DefaultReliable); }

        /// <summary>
        /// Writes the message to bytes, delivered to the other end on the next frame.
        /// </summary>
        public bool SendByChannel(short msgType, MessageBase msg, int channelId) {
            // The channel id is ignored, so every message goes through the one ordered queue,
            // while in Unity the channel picks reliable or unreliable delivery.
            if (peer == null) return false;
            NetworkWriter writer = new NetworkWriter();
            msg.Serialize(writer);
            queue.Enqueue((peer, msgType, writer.ToArray()));
            return true;
        }

        public void RegisterHandler(short msgType, NetworkMessageDelegate handler) { handlers[msgType] = handler; }

        /// <summary>
        /// Delivers what was sent, in order, with what the handlers send in turn.
        /// </summary>
        internal static void Deliver() {
            while (queue.Count > 0) {
                (NetworkConnection to, short type, byte[] data) = queue.Dequeue();
                NetworkMessageDelegate handler;
                // A message for a closed connection or an unregistered type is dropped silently,
                // while Unity logs an error for an unknown message id.
                if (to.peer == null || !to.handlers.TryGetValue(type, out handler)) continue;
                try {
                    handler(new NetworkMessage { conn = to, reader = new NetworkReader(data) });
                } catch (Exception e) {
                    Debug.LogException(e);
                }
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SyncVarAttribute : Attribute {
        public string hook;
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class CommandAttribute : Attribute {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ClientRpcAttribute : Attribute {
    }
}
