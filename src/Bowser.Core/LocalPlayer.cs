using System;
using UnityEngine;

namespace Bowser.Core
{
    /// <summary>
    /// The player on this machine.
    /// </summary>
    public class LocalPlayer : MonoBehaviour
    {
        public PlayerData PlayerData = new PlayerData();
    }

    [Serializable]
    public class PlayerData
    {
        public string playerName;
        public Transform headset;
    }
}
