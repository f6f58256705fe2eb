/*
 * Tuning asset for the RC boat modes. It holds the grow and shrink curves and durations for place
 * labels, the win conditions for each mode, ring spawn and lifetime timings, the countdown texts
 * and the string id prefix for place labels. Durations named with Milliseconds are in
 * milliseconds; scaleUpTime and scaleDownTime are divided into Time.time differences.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{
    [CreateAssetMenu(menuName = "Bowser/RCBoatSettings")]
    public sealed class RCGameModeSettings : ScriptableObject
    {
        /// <summary>
        /// Read by the position handler at elapsed time over scaleUpTime. Growing ends once its
        /// output reaches 1.
        /// </summary>
        public AnimationCurve scaleUpCurve;
        public float scaleUpTime;

        /// <summary>
        /// Read from 1 down to 0 over scaleDownTime. Shrinking ends once its output reaches 0.
        /// </summary>
        public AnimationCurve scaleDownCurve;
        public float scaleDownTime;

        [Tooltip("How long after no players holding controller will a game mode exit and reset to have no active game mode.")]
        public float resetGameModeAfterInactivityDuration = 20;

        [Header("Normal mode.")]
        public int numOfLaps = 3;

        [Header("OneRing mode.")]
        public int winAtNumOfPoints = 10;

        [Header("ManyRings mode.")]
        public int numOfRingsInManyMode = 3;
        public int raceTimeMilliseconds = 30 * 1000;

        [Header("Common for point modes.")]
        public int timeBetweenRingSpawnMilliseconds = 1000;
        public int ringLifetimeMilliseconds = 10 * 1000;

        [Header("Common for all modes.")]
        public int countdownTimeMilliseconds = 3 * 1000;
        public string countdownText3 = "3";
        public string countdownText2 = "2";
        public string countdownText1 = "1";
        public string countdownTextGo = "GO";

        /// <summary>
        /// The position handler appends the zero-based place, so the leader's string id ends in 0.
        /// </summary>
        public string positionsStringIdPrefix = "Bowser/RCBoat/Positions/";
    }
}
