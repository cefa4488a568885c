// Plain stand-in for the Play Games real-time multiplayer service, not the service itself: there
// is no network, and each message sent is kept where the caller can read it.
using System.Collections.Generic;

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        private static readonly PlayGamesPlatform instance = new PlayGamesPlatform();
        private readonly RealTimeClient realTime = new RealTimeClient();

        public static PlayGamesPlatform Instance
        {
            get { return instance; }
        }

        public RealTimeClient RealTime
        {
            get { return realTime; }
        }
    }

    /// <summary>
    /// The real-time room: sends go nowhere and are kept in SentMessages.
    /// </summary>
    public class RealTimeClient
    {
        /// <summary>
        /// One message sent to all.
        /// </summary>
        public class Message
        {
            public bool Reliable;
            public byte[] Data;
        }

        public readonly List<Message> SentMessages = new List<Message>();

        public void SendMessageToAll(bool reliable, byte[] data)
        {
            SentMessages.Add(new Message { Reliable = reliable, Data = data });
        }
    }
}
