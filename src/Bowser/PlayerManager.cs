using System.Collections.Generic;
using Bowser.Core;

namespace Bowser
{
    /// <summary>
    /// The players in the room by Photon actor number; the app adds each player as they join.
    /// </summary>
    public class PlayerManager
    {
        private readonly Dictionary<int, PlayerData> players = new Dictionary<int, PlayerData>();

        public void AddPlayer(int actorNumber, PlayerData player)
        {
            players[actorNumber] = player;
        }

        public PlayerData GetPlayer(int actorNumber)
        {
            return players[actorNumber];
        }
    }
}
