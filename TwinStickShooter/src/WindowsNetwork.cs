/*
 * Batches game-event text and exchanges it with other players over an XNA NetworkSession.
 * AddToData appends strings only while Online is set. SendAll adds an <EOF> marker and sends the
 * batch reliably from every local gamer. GetResponse pumps the session, collects text from remote
 * senders, and returns everything gathered since its previous call. Both take the session path
 * only when UseSockets is false, and in that mode networkSession must be assigned before either is
 * called.
 */
using System;

using System.Net.Sockets;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace TwinStickShooter
{
    public class WindowsNetwork
    {
        /// <summary>
        /// False selects the NetworkSession path in both GetResponse and SendAll.
        /// </summary>
        public static bool UseSockets = false;

        /// <summary>
        /// Gates AddToData: while false, event text is discarded instead of queued.
        /// </summary>
        public static bool Online = false;
        public static bool SaveConnectionLog = true;

        static string NetworkData = "";
        static string response = string.Empty;

        public delegate void Connected(bool connected);
        public static event Connected connected;

        //the new stuff!
        public static NetworkSession networkSession = null;

        /// <summary>
        /// One step of connecting, taken each frame while the game tries to connect. The host
        /// creates its session and waits in it; the joiner joins the session it finds, or reports
        /// that there is none. connected(true) is raised once both players are in the session.
        /// </summary>
        public static void Connect(bool host)
        {
            if (networkSession == null)
            {
                try
                {
                    if (host)
                        networkSession = NetworkSession.Create(NetworkSessionType.SystemLink, 1, 2);
                    else
                    {
                        AvailableNetworkSessionCollection sessions = NetworkSession.Find(NetworkSessionType.SystemLink, 1, null);
                        if (sessions.Count > 0)
                            networkSession = NetworkSession.Join(sessions[0]);
                    }
                }
                catch (SocketException)
                {
                }
                if (networkSession == null)
                {
                    RaiseConnected(false);
                    return;
                }
            }
            networkSession.Update();
            if (networkSession.AllGamers.Count > 1)
                RaiseConnected(true);
        }

        // Each attempt subscribes anew, so its handlers are let go once it ends.
        static void RaiseConnected(bool isConnected)
        {
            Connected handler = connected;
            connected = null;
            if (handler != null)
                handler(isConnected);
        }

        public static string GetResponse()
        {
            if (!UseSockets)
            {
                networkSession.Update();
                foreach (LocalNetworkGamer g in networkSession.LocalGamers)
                {
                    PacketReader pr = new PacketReader();
                    while (g.IsDataAvailable)
                    {
                        NetworkGamer sender;
                        g.ReceiveData(pr, out sender);
                        if (sender.IsLocal)
                            continue;//no reason to use the one we sent.
                        string str = pr.ReadString();
                        // Splitting removes the <EOF> markers and, through RemoveEmptyEntries, the
                        // empty piece after a trailing marker. So "a<EOF>b<EOF>" appends "ab" to
                        // response, with no separator left between batches.
                        string[] strs = str.Split(new string[] { "<EOF>" }, StringSplitOptions.RemoveEmptyEntries);
                        for (int i = 0; i < strs.Length; i++)
                        {
                            if (!str.EndsWith("<EOF>") && i == strs.Length - 2)
                            {
                                break;
                            }
                            response += strs[i];
                        }
                    }

                }
            }
            lock (response)
            {
                // Returns everything gathered since the previous call and then clears it, so each
                // batch is handed out once.
                string str = response;//we want to return a copy
                response = "";
                return str;
            }
        }

        public static void AddToData(string data)
        {
            if (Online)
            {
                NetworkData += data;
            }
        }

        public static bool SendAll()
        {
            // The buffer is emptied before the mode check. When UseSockets is true, the batch is
            // therefore dropped and false is returned.
            string str = NetworkData + "<EOF>";
            NetworkData = "";
            if (!UseSockets)
            {
                if (networkSession != null)
                {
                    foreach (LocalNetworkGamer g in networkSession.LocalGamers)
                    {

                        PacketWriter pw = new PacketWriter();
                        pw.Write(str);
                        g.SendData(pw, SendDataOptions.Reliable);
                    }
                    NetworkData = "";
                }
                else
                {
                    // In session mode a missing session is an error rather than a silent skip.
                    throw new Exception("The Network Session was closed");
                }
                return true;
            }
            return false;
        }
    }
}
