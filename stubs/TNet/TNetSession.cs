// Stand-in for TNet (TNManager, TNServerInstance, GameClient, Tools, lobby and server lists, BinaryExtensions):
// written from the game's calls. No server is built and no socket is opened: a server "started" here is
// only this process, connecting to it on this machine's loopback address and port succeeds at once, and
// connecting anywhere else fails through onConnect(false, message). UDP is never available.
using System;
using System.IO;
using System.Net;
using UnityEngine;

namespace TNet
{
    public enum Packet { RequestPing }

    public static partial class TNServerInstance
    {
        static int tcpPort;
        public static bool isActive { get; private set; }
        public static string serverName = "";

        /// <summary>
        /// Here lobbyPort and fileName are ignored, and no lobby server or save file is involved,
        /// unlike TNet, which uses both when it starts a server.
        /// </summary>
        public static bool Start(int tcpPort, int udpPort, int lobbyPort, string fileName, bool openPort)
        {
            return Start(tcpPort, udpPort, openPort);
        }

        public static bool Start(int tcpPort, int udpPort, bool openPort)
        {
            if (isActive) return false;
            TNServerInstance.tcpPort = tcpPort;
            isActive = true;
            return true;
        }

        public static void Stop()
        {
            isActive = false;
            TNManager.Disconnect();
        }

        internal static bool Accepts(IPAddress address, int port)
        {
            return isActive && address != null && IPAddress.IsLoopback(address) && port == tcpPort;
        }
    }

    public partial class GameClient
    {
        readonly MemoryStream buffer = new MemoryStream();

        public BinaryWriter BeginSend(Packet type)
        {
            buffer.SetLength(0);
            var writer = new BinaryWriter(buffer);
            writer.Write((byte)type);
            return writer;
        }

        // Nothing is sent to any host.
        public void EndSend(IPEndPoint target) { buffer.SetLength(0); }
    }

    public static partial class TNManager
    {
        public static event Action<bool, string> onConnect;
        public static event Action onDisconnect;
        public static event Action<int, bool, string> onJoinChannel;
        public static event Action<int> onLeaveChannel;
        public static event Action<int, Player> onPlayerJoin;
        public static event Action<int, Player> onPlayerLeave;
        public static event Action<Player, string> onRenamePlayer;

        public static readonly Player player = new Player(1, "Guest");
        public static readonly GameClient client = new GameClient();
        static readonly List<Player> others = new List<Player>();

        public static bool isConnected { get; private set; }
        public static bool isInChannel { get; private set; }
        /// <summary>
        /// This is always false because Connect settles within the same call, whereas TNet reports
        /// true while a connection attempt is still pending.
        /// </summary>
        public static bool isTryingToConnect { get { return false; } }
        /// <summary>
        /// This is always false because JoinChannel settles within the same call, whereas TNet
        /// reports true until the server answers the join request.
        /// </summary>
        public static bool isJoiningChannel { get { return false; } }
        public static bool canUseUDP { get { return false; } }
        public static int lastChannelID { get; private set; }

        // Offline the only player is the host; connected, this machine hosts once it has started the
        // server and joined the server's channel.
        public static bool isHosting { get { return !isConnected || (isInChannel && TNServerInstance.isActive); } }

        // The other players: there are none.
        public static List<Player> players { get { return others; } }

        public static string playerName
        {
            get { return player.name; }
            set
            {
                string previous = player.name;
                player.name = value;
                if (isConnected && previous != value) onRenamePlayer?.Invoke(player, previous);
            }
        }

        /// <summary>
        /// The local player is given as host of any channel ID, even one it has not joined, unlike
        /// TNet, which names the channel's actual host.
        /// </summary>
        public static Player GetHost(int channelID) { return player; }

        public static void Connect(string address, int port)
        {
            Connect(Tools.ResolveEndPoint(address, port), null);
        }

        /// <summary>
        /// onConnect is raised before this method returns, so a handler subscribed after the call
        /// never sees the result, while TNet delivers it later from its packet processing.
        /// </summary>
        public static void Connect(IPEndPoint externalIP, IPEndPoint internalIP)
        {
            if (isConnected) return;
            IPEndPoint local = externalIP != null && TNServerInstance.Accepts(externalIP.Address, externalIP.Port) ? externalIP
                : internalIP != null && TNServerInstance.Accepts(internalIP.Address, internalIP.Port) ? internalIP : null;
            if (local == null)
            {
                onConnect?.Invoke(false, "Unable to connect to " + (externalIP != null ? externalIP.ToString() : "an unknown address"));
                return;
            }
            isConnected = true;
            onConnect?.Invoke(true, null);
        }

        public static void Disconnect()
        {
            if (!isConnected) return;
            if (isInChannel)
            {
                isInChannel = false;
                onLeaveChannel?.Invoke(lastChannelID);
            }
            isConnected = false;
            onDisconnect?.Invoke();
        }

        /// <summary>
        /// levelName, persistent and playerLimit are ignored, so joining loads no level, unlike
        /// TNet, which loads levelName on joining; onJoinChannel is also raised before the call
        /// returns.
        /// </summary>
        public static void JoinChannel(int channelID, string levelName, bool persistent, int playerLimit)
        {
            if (!isConnected)
            {
                onJoinChannel?.Invoke(channelID, false, "Not connected");
                return;
            }
            if (isInChannel) onLeaveChannel?.Invoke(lastChannelID);
            lastChannelID = channelID;
            isInChannel = true;
            onJoinChannel?.Invoke(channelID, true, null);
        }

        public static bool StartUDP(int udpPort) { return false; }

        public static void StopUDP() { }
    }

    public static partial class Tools
    {
        // Not looked up: no service is asked, so this machine's own address stands for it.
        public static IPAddress externalAddress { get { return IPAddress.Loopback; } }

        // Literal addresses only: no name is resolved.
        public static IPEndPoint ResolveEndPoint(string address, int port)
        {
            if (string.IsNullOrEmpty(address)) return null;
            if (address == "localhost") return new IPEndPoint(IPAddress.Loopback, port);
            return IPAddress.TryParse(address, out IPAddress ip) ? new IPEndPoint(ip, port) : null;
        }
    }

    public partial class ServerList
    {
        public partial class Entry
        {
            public string name;
            public IPEndPoint externalAddress;
            public IPEndPoint internalAddress;
        }

        public List<Entry> list = new List<Entry>();
    }

    public static partial class TNLobbyClient
    {
        public static ServerList knownServers = new ServerList();
    }

    public partial class TNUdpLobbyClient : MonoBehaviour
    {
        public int remotePort;
    }

    // Type-tagged binary form of argument arrays, so ReadArray gives back what WriteArray was given.
    public static partial class BinaryExtensions
    {
        enum Code : byte
        {
            Null, Bool, Byte, SByte, Char, Short, UShort, Int, UInt, Long, ULong, Float, Double, String,
            Vector2, Vector3, Vector4, Quaternion, Color, Color32, Enum, Array
        }

        public static void WriteArray(this BinaryWriter bw, params object[] objs)
        {
            objs = objs ?? new object[0];
            bw.Write(objs.Length);
            foreach (object o in objs) WriteObject(bw, o);
        }

        public static object[] ReadArray(this BinaryReader reader)
        {
            int count = reader.ReadInt32();
            var objs = new object[count];
            for (int i = 0; i < count; i++) objs[i] = ReadObject(reader);
            return objs;
        }

        static void WriteObject(BinaryWriter bw, object o)
        {
            if (o == null) { bw.Write((byte)Code.Null); return; }
            WriteType(bw, o.GetType());
            WriteValue(bw, o);
        }

        static object ReadObject(BinaryReader br)
        {
            Type type = ReadType(br);
            return type == null ? null : ReadValue(br, type);
        }

        static void WriteType(BinaryWriter bw, Type t)
        {
            if (t.IsEnum) { bw.Write((byte)Code.Enum); bw.Write(t.AssemblyQualifiedName); return; }
            if (t.IsArray) { bw.Write((byte)Code.Array); WriteType(bw, t.GetElementType()); return; }
            bw.Write((byte)CodeOf(t));
        }

        static Type ReadType(BinaryReader br)
        {
            var code = (Code)br.ReadByte();
            switch (code)
            {
                case Code.Null: return null;
                case Code.Enum: return Type.GetType(br.ReadString(), true);
                case Code.Array: return (ReadType(br) ?? typeof(object)).MakeArrayType();
                default: return TypeOf(code);
            }
        }

        static Code CodeOf(Type t)
        {
            if (t == typeof(object)) return Code.Null;
            for (Code c = Code.Bool; c < Code.Enum; c++) if (TypeOf(c) == t) return c;
            throw new ArgumentException("[TNet] Unable to write an argument of type " + t);
        }

        static Type TypeOf(Code c)
        {
            switch (c)
            {
                case Code.Bool: return typeof(bool);
                case Code.Byte: return typeof(byte);
                case Code.SByte: return typeof(sbyte);
                case Code.Char: return typeof(char);
                case Code.Short: return typeof(short);
                case Code.UShort: return typeof(ushort);
                case Code.Int: return typeof(int);
                case Code.UInt: return typeof(uint);
                case Code.Long: return typeof(long);
                case Code.ULong: return typeof(ulong);
                case Code.Float: return typeof(float);
                case Code.Double: return typeof(double);
                case Code.String: return typeof(string);
                case Code.Vector2: return typeof(Vector2);
                case Code.Vector3: return typeof(Vector3);
                case Code.Vector4: return typeof(Vector4);
                case Code.Quaternion: return typeof(Quaternion);
                case Code.Color: return typeof(Color);
                case Code.Color32: return typeof(Color32);
                default: return typeof(object);
            }
        }

        static void WriteValue(BinaryWriter bw, object o)
        {
            switch (o)
            {
                case Array a:
                    bw.Write(a.Length);
                    bool tagged = !a.GetType().GetElementType().IsValueType;
                    foreach (object e in a) { if (tagged) WriteObject(bw, e); else WriteValue(bw, e); }
                    return;
                case Enum e: bw.Write(Convert.ToInt64(e)); return;
                case bool v: bw.Write(v); return;
                case byte v: bw.Write(v); return;
                case sbyte v: bw.Write(v); return;
                case char v: bw.Write(v); return;
                case short v: bw.Write(v); return;
                case ushort v: bw.Write(v); return;
                case int v: bw.Write(v); return;
                case uint v: bw.Write(v); return;
                case long v: bw.Write(v); return;
                case ulong v: bw.Write(v); return;
                case float v: bw.Write(v); return;
                case double v: bw.Write(v); return;
                case string v: bw.Write(v); return;
                case Vector2 v: bw.Write(v.x); bw.Write(v.y); return;
                case Vector3 v: bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); return;
                case Vector4 v: bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); bw.Write(v.w); return;
                case Quaternion v: bw.Write(v.x); bw.Write(v.y); bw.Write(v.z); bw.Write(v.w); return;
                case Color v: bw.Write(v.r); bw.Write(v.g); bw.Write(v.b); bw.Write(v.a); return;
                case Color32 v: bw.Write(v.r); bw.Write(v.g); bw.Write(v.b); bw.Write(v.a); return;
                default: throw new ArgumentException("[TNet] Unable to write an argument of type " + o.GetType());
            }
        }

        static object ReadValue(BinaryReader br, Type t)
        {
            if (t.IsArray)
            {
                Type et = t.GetElementType();
                var a = Array.CreateInstance(et, br.ReadInt32());
                for (int i = 0; i < a.Length; i++) a.SetValue(!et.IsValueType ? ReadObject(br) : ReadValue(br, et), i);
                return a;
            }
            if (t.IsEnum) return Enum.ToObject(t, br.ReadInt64());
            if (t == typeof(bool)) return br.ReadBoolean();
            if (t == typeof(byte)) return br.ReadByte();
            if (t == typeof(sbyte)) return br.ReadSByte();
            if (t == typeof(char)) return br.ReadChar();
            if (t == typeof(short)) return br.ReadInt16();
            if (t == typeof(ushort)) return br.ReadUInt16();
            if (t == typeof(int)) return br.ReadInt32();
            if (t == typeof(uint)) return br.ReadUInt32();
            if (t == typeof(long)) return br.ReadInt64();
            if (t == typeof(ulong)) return br.ReadUInt64();
            if (t == typeof(float)) return br.ReadSingle();
            if (t == typeof(double)) return br.ReadDouble();
            if (t == typeof(string)) return br.ReadString();
            if (t == typeof(Vector2)) return new Vector2(br.ReadSingle(), br.ReadSingle());
            if (t == typeof(Vector3)) return new Vector3(br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
            if (t == typeof(Vector4)) return new Vector4(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
            if (t == typeof(Quaternion)) return new Quaternion(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
            if (t == typeof(Color)) return new Color(br.ReadSingle(), br.ReadSingle(), br.ReadSingle(), br.ReadSingle());
            if (t == typeof(Color32)) return new Color32(br.ReadByte(), br.ReadByte(), br.ReadByte(), br.ReadByte());
            return null;
        }
    }
}
