// Stand-in for the Xbox Live network session service (Microsoft.Xna.Framework.Net), which
// MonoGame lacks; it works in-process. The session's enums, properties, event args and errors.
using System;
using Microsoft.Xna.Framework.GamerServices;

namespace Microsoft.Xna.Framework.Net
{
    public enum NetworkSessionType
    {
        Local,
        SystemLink,
        PlayerMatch,
        Ranked,
    }

    /// <summary>
    /// This stub has only Lobby and Playing, unlike XNA, whose NetworkSessionState also has an
    /// Ended value.
    /// </summary>
    public enum NetworkSessionState
    {
        Lobby,
        Playing,
    }

    /// <summary>
    /// This stub gives only two reasons, unlike XNA, which also reports ClientSignedOut and
    /// RemovedByHost.
    /// </summary>
    public enum NetworkSessionEndReason
    {
        HostEndedSession,
        Disconnected,
    }

    public enum NetworkSessionJoinError
    {
        SessionNotFound,
        SessionFull,
    }

    public enum SendDataOptions
    {
        None,
        Reliable,
        InOrder,
        ReliableInOrder,
    }

    // Eight optional integers that describe a session and are searched by BeginFind.
    public class NetworkSessionProperties
    {
        readonly int?[] values = new int?[8];

        public int? this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        internal void CopyFrom(NetworkSessionProperties other)
        {
            if (other != null)
            {
                other.values.CopyTo(values, 0);
            }
        }

        // True when every property set in search has the same value here.
        internal bool Matches(NetworkSessionProperties search)
        {
            for (int i = 0; search != null && i < values.Length; i++)
            {
                if (search.values[i] != null && search.values[i] != values[i])
                {
                    return false;
                }
            }
            return true;
        }
    }

    public class GamerJoinedEventArgs : EventArgs
    {
        public GamerJoinedEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GamerLeftEventArgs : EventArgs
    {
        public GamerLeftEventArgs(NetworkGamer gamer)
        {
            Gamer = gamer;
        }

        public NetworkGamer Gamer { get; private set; }
    }

    public class GameStartedEventArgs : EventArgs
    {
    }

    public class GameEndedEventArgs : EventArgs
    {
    }

    public class NetworkSessionEndedEventArgs : EventArgs
    {
        public NetworkSessionEndedEventArgs(NetworkSessionEndReason endReason)
        {
            EndReason = endReason;
        }

        public NetworkSessionEndReason EndReason { get; private set; }
    }

    public class InviteAcceptedEventArgs : EventArgs
    {
        public InviteAcceptedEventArgs(SignedInGamer gamer, bool isCurrentSession)
        {
            Gamer = gamer;
            IsCurrentSession = isCurrentSession;
        }

        public SignedInGamer Gamer { get; private set; }

        public bool IsCurrentSession { get; private set; }
    }

    public class NetworkException : Exception
    {
        public NetworkException(string message)
            : base(message)
        {
        }
    }

    public class NetworkSessionJoinException : NetworkException
    {
        public NetworkSessionJoinException(string message, NetworkSessionJoinError joinError)
            : base(message)
        {
            JoinError = joinError;
        }

        public NetworkSessionJoinError JoinError { get; private set; }
    }
}
