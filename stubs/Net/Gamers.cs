// Stand-in for the Xbox Live network session service (Microsoft.Xna.Framework.Net), which
// MonoGame lacks; it works in-process. A gamer's own machine holds its LocalNetworkGamer
// (readiness, inbox); the other views show it as a remote NetworkGamer pointing back to it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public class NetworkGamer : Gamer
    {
        internal NetworkGamer(NetworkSession session, LocalNetworkGamer origin, string gamertag, byte id)
            : base(gamertag)
        {
            Session = session;
            Origin = origin;
            Id = id;
        }

        // The view this object belongs to, and the gamer's object on its own machine.
        internal NetworkSession Session { get; private set; }
        internal LocalNetworkGamer Origin { get; set; }

        public byte Id { get; private set; }

        public bool IsLocal
        {
            get { return Origin == this; }
        }

        public bool IsHost
        {
            get { return Origin == Session.Shared.HostGamer; }
        }

        // There is no voice chat.
        public bool IsTalking
        {
            get { return false; }
        }

        // Shared by every view; only the gamer's own machine may set it.
        public bool IsReady
        {
            get { return Origin.Ready; }
            set
            {
                if (!IsLocal)
                {
                    throw new InvalidOperationException("Only a local gamer's readiness can be set.");
                }
                Origin.Ready = value;
            }
        }
    }

    public class LocalNetworkGamer : NetworkGamer
    {
        readonly Queue<KeyValuePair<LocalNetworkGamer, byte[]>> inbox = new Queue<KeyValuePair<LocalNetworkGamer, byte[]>>();

        internal LocalNetworkGamer(NetworkSession session, SignedInGamer signedInGamer, byte id)
            : base(session, null, signedInGamer.Gamertag, id)
        {
            Origin = this;
            SignedInGamer = signedInGamer;
        }

        internal bool Ready;

        public SignedInGamer SignedInGamer { get; private set; }

        public bool IsDataAvailable
        {
            get { return inbox.Count > 0; }
        }

        // Sends to every gamer in the session, this one included.
        public void SendData(PacketWriter data, SendDataOptions options)
        {
            SendData(data, options, null);
        }

        // Every option is reliable and in order here. The writer is emptied, as on the Xbox.
        public void SendData(PacketWriter data, SendDataOptions options, NetworkGamer recipient)
        {
            byte[] bytes = data.TakeData();
            SharedSession shared = Session.Shared;
            if (shared.Ended || !shared.Gamers.Contains(this))
            {
                return;
            }
            foreach (LocalNetworkGamer gamer in shared.Gamers)
            {
                if (recipient == null || recipient.Origin == gamer)
                {
                    gamer.inbox.Enqueue(new KeyValuePair<LocalNetworkGamer, byte[]>(this, bytes));
                }
            }
        }

        // The sender is as this machine sees it, or null if it has left.
        public int ReceiveData(PacketReader data, out NetworkGamer sender)
        {
            if (inbox.Count == 0)
            {
                throw new InvalidOperationException("No data is available.");
            }
            KeyValuePair<LocalNetworkGamer, byte[]> packet = inbox.Dequeue();
            sender = Session.ViewOf(packet.Key);
            data.SetData(packet.Value);
            return packet.Value.Length;
        }
    }

    public class GamerCollection<T> : ReadOnlyCollection<T> where T : Gamer
    {
        internal GamerCollection(IList<T> gamers)
            : base(gamers)
        {
        }
    }
}
