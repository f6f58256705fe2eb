/*
 * Race data shared by the RC boat handlers and menu: phase, mode, start and end server timestamps,
 * and the local and winning boat indices. The NonSerialized fields are shown in the inspector but
 * not saved.
 */
using InspectorToolkit;
using UnityEngine;

namespace Bowser.RCVehicle
{
    [System.Serializable]
    public sealed class RCRaceInfo
    {
        [System.NonSerialized, ShowInInspector]
        public RaceState raceState;

        [System.NonSerialized, ShowInInspector]
        public GameMode gameMode;

        [System.NonSerialized, ShowInInspector]
        public bool raceTimeHasBeenSet;

        public int raceStartMillisecondTimestamp;
        public int raceEndMillisecondTimestamp;

        public bool raceSetThroughUI;

        /// <summary>
        /// -1 means the local player has no boat, and the menu stays hidden.
        /// </summary>
        public int myBoatIndex;
        public int winnerBoatIndex;

        [System.NonSerialized, ShowInInspector]
        public bool isGameResetCountdownActive;

        [System.NonSerialized, ShowInInspector]
        public float gameResetAtTime;
    }
}
