/*
 * Declares two callback contracts. The first receives race, ring, music, impact and listening-area
 * events, mostly with a world position. The second receives race progress as gate and lap indices.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{
    public interface IRCBoatTriggerHandler
    {
        void OnRaceCountdownBeep(Vector3 position);
        void OnRaceStart(Vector3 position);
        void OnRaceFinish(Vector3 position);

        void OnYouWonRace(Vector3 position);
        void OnYouLostRace(Vector3 position);

        void OnPassedGate(Vector3 position);
        void OnPassedFinishline(Vector3 position);

        void OnRingSpawn(Vector3 position);
        void OnRingDespawn(Vector3 position);

        /// <summary>
        /// A ring pickup goes to one of two callbacks, depending on whether the receiver's own boat
        /// got it; boatNumber identifies the boat.
        /// </summary>
        void OnYouGotRing(int boatNumber, Vector3 position);
        void OnSomeoneElseGotRing(int boatNumber, Vector3 position);

        void OnStartMusic(Transform playerTransform);
        void OnStopMusic(Transform playerTransform);

        void OnBoatImpact(Transform boatTransform, float boatSpeed, Collider hitObject);

        void OnPlayerEnterListeningArea();
        void OnPlayerExitListeningArea();
        void OnSilentListeningAreaSounds();
    }

    /// <summary>
    /// Reports race progress by gate and lap index instead of by world position.
    /// </summary>
    public interface IRCBoatRaceTracking
    {
        void OnRaceStarted();
        void OnPassedGate(int gateIndex, int lapIndex);
        void OnPassFinishLine(int lapIndex);
        void OnWonRace();
        void OnLostRace();
    }
}
