/*
 * Stand-in for XNA 4.0's Microsoft.Xna.Framework.Net, which MonoGame does not have: System Link
 * sessions between games on this machine or a LAN, over TCP. The host listens on Address until its
 * session is full; Find connects to it and Join takes that connection. A packet is sent whole, as
 * its length and its bytes, to every other gamer in the session, in order. Address is the
 * environment variable XNA_SYSTEMLINK_ADDRESS ("host:port") where it is set, else this machine.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        SystemLink
    }

    /// <summary>
    /// XNA also has InOrder, ReliableInOrder and Chat; this stub has only these two.
    /// </summary>
    public enum SendDataOptions
    {
        None,
        Reliable
    }

    /// <summary>
    /// Empty in this stub, whereas XNA's holds integer properties that Find matches sessions
    /// against.
    /// </summary>
    public class NetworkSessionProperties
    {
    }

    public class GamerCollection<T> : ReadOnlyCollection<T>
    {
        internal GamerCollection(IList<T> gamers) : base(gamers)
        {
        }
    }

    public class AvailableNetworkSession
    {
        internal TcpClient Host;
    }

    public class AvailableNetworkSessionCollection : ReadOnlyCollection<AvailableNetworkSession>
    {
        internal AvailableNetworkSessionCollection(IList<AvailableNetworkSession> sessions) : base(sessions)
        {
        }
    }

    public class NetworkGamer
    {
        internal TcpClient Link;
        internal List<byte> Received = new List<byte>();

        public bool IsLocal { get { return Link == null; } }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        internal NetworkSession Session;
        internal Queue<KeyValuePair<NetworkGamer, byte[]>> Inbox = new Queue<KeyValuePair<NetworkGamer, byte[]>>();

        public bool IsDataAvailable { get { return Inbox.Count > 0; } }

        /// <summary>
        /// options is ignored. Every packet goes over TCP, so it arrives whole and in order,
        /// whereas in XNA a packet sent with None may be lost or reordered.
        /// </summary>
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            byte[] packet = data.TakeBytes();
            byte[] frame = new byte[4 + packet.Length];
            BitConverter.GetBytes(packet.Length).CopyTo(frame, 0);
            packet.CopyTo(frame, 4);
            foreach (NetworkGamer gamer in Session.AllGamers)
            {
                if (gamer.IsLocal)
                    continue;
                try
                {
                    gamer.Link.GetStream().Write(frame, 0, frame.Length);
                }
                catch (IOException)
                {
                    Session.Leave(gamer);
                }
            }
        }

        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            KeyValuePair<NetworkGamer, byte[]> packet = Inbox.Dequeue();
            sender = packet.Key;
            data.Load(packet.Value);
            return packet.Value.Length;
        }
    }

    public class PacketWriter : BinaryWriter
    {
        public PacketWriter() : base(new MemoryStream())
        {
        }

        internal byte[] TakeBytes()
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            byte[] bytes = stream.ToArray();
            stream.SetLength(0);
            return bytes;
        }
    }

    public class PacketReader : BinaryReader
    {
        public PacketReader() : base(new MemoryStream())
        {
        }

        internal void Load(byte[] packet)
        {
            MemoryStream stream = (MemoryStream)BaseStream;
            stream.SetLength(0);
            stream.Write(packet, 0, packet.Length);
            stream.Position = 0;
        }
    }

    public sealed class NetworkSession : IDisposable
    {
        public static string Address = Environment.GetEnvironmentVariable("XNA_SYSTEMLINK_ADDRESS") ?? "127.0.0.1:31415";

        TcpListener listener;
        readonly int maxGamers;
        readonly List<LocalNetworkGamer> localGamers = new List<LocalNetworkGamer>();
        readonly List<NetworkGamer> allGamers = new List<NetworkGamer>();

        public GamerCollection<LocalNetworkGamer> LocalGamers { get { return new GamerCollection<LocalNetworkGamer>(localGamers); } }
        public GamerCollection<NetworkGamer> AllGamers { get { return new GamerCollection<NetworkGamer>(allGamers); } }

        NetworkSession(int maxLocalGamers, int maxGamers)
        {
            this.maxGamers = maxGamers;
            for (int i = 0; i < maxLocalGamers; i++)
            {
                LocalNetworkGamer gamer = new LocalNetworkGamer();
                gamer.Session = this;
                localGamers.Add(gamer);
                allGamers.Add(gamer);
            }
        }

        static IPEndPoint EndPoint()
        {
            return IPEndPoint.Parse(Address);
        }

        // Hosts a session that waits, in Update, for gamers to join.
        public static NetworkSession Create(NetworkSessionType sessionType, int maxLocalGamers, int maxGamers)
        {
            NetworkSession session = new NetworkSession(maxLocalGamers, maxGamers);
            session.listener = new TcpListener(EndPoint());
            session.listener.Start();
            return session;
        }

        // Lists the session hosted at Address, if one answers within a second and has room.
        public static AvailableNetworkSessionCollection Find(NetworkSessionType sessionType, int maxLocalGamers, NetworkSessionProperties searchProperties)
        {
            // sessionType, maxLocalGamers and searchProperties are ignored. Only the one endpoint
            // in Address is tried, whereas XNA searches the local network for System Link
            // sessions.
            List<AvailableNetworkSession> found = new List<AvailableNetworkSession>();
            TcpClient host = new TcpClient();
            try
            {
                if (host.ConnectAsync(EndPoint()).Wait(1000))
                {
                    AvailableNetworkSession session = new AvailableNetworkSession();
                    session.Host = host;
                    found.Add(session);
                }
            }
            catch (AggregateException)
            {
            }
            if (found.Count == 0)
                host.Dispose();
            return new AvailableNetworkSessionCollection(found);
        }

        public static NetworkSession Join(AvailableNetworkSession availableSession)
        {
            // A joined session always has one local gamer and two gamers in all, whatever the host
            // allows.
            NetworkSession session = new NetworkSession(1, 2);
            NetworkGamer host = new NetworkGamer();
            host.Link = availableSession.Host;
            session.allGamers.Insert(0, host);
            return session;
        }

        // Takes in joining gamers and the packets that have arrived.
        public void Update()
        {
            while (listener != null && listener.Pending())
            {
                NetworkGamer gamer = new NetworkGamer();
                gamer.Link = listener.AcceptTcpClient();
                allGamers.Add(gamer);
                if (allGamers.Count >= maxGamers)
                {
                    listener.Stop();
                    listener = null;
                }
            }
            foreach (NetworkGamer gamer in allGamers.ToArray())
            {
                if (gamer.IsLocal)
                    continue;
                try
                {
                    byte[] buffer = new byte[4096];
                    while (gamer.Link.Available > 0)
                    {
                        int read = gamer.Link.GetStream().Read(buffer, 0, buffer.Length);
                        for (int i = 0; i < read; i++)
                            gamer.Received.Add(buffer[i]);
                    }
                }
                catch (IOException)
                {
                    Leave(gamer);
                }
                while (gamer.Received.Count >= 4)
                {
                    int length = BitConverter.ToInt32(gamer.Received.GetRange(0, 4).ToArray(), 0);
                    if (gamer.Received.Count < 4 + length)
                        break;
                    byte[] packet = gamer.Received.GetRange(4, length).ToArray();
                    gamer.Received.RemoveRange(0, 4 + length);
                    foreach (LocalNetworkGamer local in localGamers)
                        local.Inbox.Enqueue(new KeyValuePair<NetworkGamer, byte[]>(gamer, packet));
                }
            }
        }

        internal void Leave(NetworkGamer gamer)
        {
            gamer.Link.Dispose();
            allGamers.Remove(gamer);
        }

        public void Dispose()
        {
            if (listener != null)
                listener.Stop();
            foreach (NetworkGamer gamer in allGamers.ToArray())
            {
                if (!gamer.IsLocal)
                    Leave(gamer);
            }
        }
    }
}
