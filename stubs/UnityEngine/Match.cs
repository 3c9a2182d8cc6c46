// Stand-in for the Unity engine's matchmaking service, kept in this process: rooms are created,
// listed by page, joined while they have room, and destroyed; each answer arrives on a later frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Networking.Match
{
    public enum NetworkID : ulong { Invalid = ulong.MaxValue }

    public class MatchInfo
    {
        public NetworkID networkId;
    }

    public class MatchInfoSnapshot
    {
        public NetworkID networkId;
        public string name;
        public int maxSize, currentSize;
    }

    public delegate void BasicResponseDelegate(bool success, string extendedInfo);
    public delegate void DataResponseDelegate<T>(bool success, string extendedInfo, T responseData);

    public class NetworkMatch : MonoBehaviour
    {
        public static List<MatchInfoSnapshot> rooms = new List<MatchInfoSnapshot>();
        static ulong _nextId;

        /// Opens a room with its creator as the first player; another machine's host calls this too.
        public static MatchInfoSnapshot Host(string name, uint size)
        {
            var room = new MatchInfoSnapshot { networkId = (NetworkID)(++_nextId), name = name, maxSize = (int)size, currentSize = 1 };
            rooms.Add(room);
            return room;
        }

        public void CreateMatch(string matchName, uint matchSize, bool matchAdvertise, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForMatch, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfoSnapshot room = Host(matchName, matchSize);
            Engine.Later(() => callback(true, "", new MatchInfo { networkId = room.networkId }));
        }

        public void ListMatches(int startPageNumber, int resultPageSize, string matchNameFilter, bool filterOutPrivateMatchesFromResults, int eloScoreTarget, int requestDomain, DataResponseDelegate<List<MatchInfoSnapshot>> callback)
        {
            // Rooms are matched by name only; the private-match filter, elo target and domain are
            // ignored, whereas Unity's service leaves out private matches when asked to.
            List<MatchInfoSnapshot> page = rooms.Where(r => r.name.Contains(matchNameFilter)).Skip(startPageNumber * resultPageSize).Take(resultPageSize).ToList();
            Engine.Later(() => callback(true, "", page));
        }

        public void JoinMatch(NetworkID netId, string matchPassword, string publicClientAddress, string privateClientAddress, int eloScoreForClient, int requestDomain, DataResponseDelegate<MatchInfo> callback)
        {
            MatchInfoSnapshot room = rooms.FirstOrDefault(r => r.networkId == netId);
            bool joined = room != null && room.currentSize < room.maxSize;
            if (joined) room.currentSize++;
            Engine.Later(() => callback(joined, joined ? "" : "Match is full or gone", joined ? new MatchInfo { networkId = netId } : null));
        }

        public void DestroyMatch(NetworkID netId, int requestDomain, BasicResponseDelegate callback)
        {
            bool removed = rooms.RemoveAll(r => r.networkId == netId) > 0;
            Engine.Later(() => callback(removed, ""));
        }
    }
}
