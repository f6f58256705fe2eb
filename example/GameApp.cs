/*
 * Turns the calls the boat feature makes on the game app's services into printed lines, one line
 * per call. Host creates it, registers two players in players and passes the same instance for
 * every hook interface it implements. Locomotion, sound, respawn and tracking calls go through
 * Print, which writes the calling member's name and its non-null arguments to the writer given at
 * construction. Grab registrations are not printed; they are kept in grabbables, which Host
 * indexes for its grab, release and respawn commands.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Bowser.Core;
using UnityEngine;

namespace Bowser.RCVehicle.Example
{
    /// <summary>
    /// The game app's services around the feature: locomotion, the grab registry, the players, the
    /// debug menu, and the sound and tracking hooks, which print each event as one line.
    /// </summary>
    public sealed class GameApp : IMovementManager, IRegisterGrabbable, IRCBoatTriggerHandler, IRCBoatRaceTracking, IVehicleEngineAudioFeedbackTrigger, IRCControllerAudioTrigger
    {
        /// <summary>
        /// Every event line goes to this writer; the class writes to it but never closes it.
        /// </summary>
        readonly TextWriter output;

        /// <summary>
        /// Host adds the local player and a second player here before the feature starts, then
        /// hands this manager to the feature.
        /// </summary>
        public readonly PlayerManager players = new PlayerManager();
        /// <summary>
        /// Host's debug command finds this menu's buttons by their label.
        /// </summary>
        public readonly DebugMenu debugMenu = new DebugMenu();
        /// <summary>
        /// Filled only by RegisterGrabbableInstance, in call order, so the index a host command
        /// uses is the order of registration.
        /// </summary>
        public readonly List<GrabbableData> grabbables = new List<GrabbableData>();

        public GameApp(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>
        /// Null arguments are dropped, so a missing Transform or Collider disappears from the line
        /// rather than printing empty, while false and 0 still print. Floats get two decimals, and
        /// the name is the caller's unless one is passed. For example,
        /// ForceMoveAndTurnDisabled(true, false) prints "ForceMoveAndTurnDisabled(True, False)".
        /// </summary>
        void Print(object a = null, object b = null, object c = null, [CallerMemberName] string name = null)
        {
            var args = new[] { a, b, c }.Where(arg => arg != null).Select(arg => arg is float f ? f.ToString("F2") : arg.ToString());
            output.WriteLine($"{name}({string.Join(", ", args)})");
        }

        public void ForceMoveAndTurnDisabled(bool moveDisabled, bool turnDisabled) => Print(moveDisabled, turnDisabled);
        /// <summary>
        /// A grabbable registered twice is listed twice; nothing in this class removes entries.
        /// </summary>
        public void RegisterGrabbableInstance(GrabbableData grabbable) => grabbables.Add(grabbable);

        public void OnRaceCountdownBeep(Vector3 position) => Print(position);
        public void OnRaceStart(Vector3 position) => Print(position);
        public void OnRaceFinish(Vector3 position) => Print(position);
        public void OnYouWonRace(Vector3 position) => Print(position);
        public void OnYouLostRace(Vector3 position) => Print(position);
        public void OnPassedGate(Vector3 position) => Print(position);
        public void OnPassedFinishline(Vector3 position) => Print(position);
        public void OnRingSpawn(Vector3 position) => Print(position);
        public void OnRingDespawn(Vector3 position) => Print(position);
        public void OnYouGotRing(int boatNumber, Vector3 position) => Print(boatNumber, position);
        public void OnSomeoneElseGotRing(int boatNumber, Vector3 position) => Print(boatNumber, position);
        public void OnStartMusic(Transform playerTransform) => Print(playerTransform);
        public void OnStopMusic(Transform playerTransform) => Print(playerTransform);
        public void OnBoatImpact(Transform boatTransform, float boatSpeed, Collider hitObject) => Print(boatTransform, boatSpeed, hitObject);
        public void OnPlayerEnterListeningArea() => Print();
        public void OnPlayerExitListeningArea() => Print();
        public void OnSilentListeningAreaSounds() => Print();

        /// <summary>
        /// Passing name replaces the caller's name. So OnPassedGate(2, 1) on this interface prints
        /// "Tracking.OnPassedGate(2, 1)" and can't be confused with the position-based OnPassedGate
        /// line above.
        /// </summary>
        void IRCBoatRaceTracking.OnRaceStarted() => Print(name: "Tracking.OnRaceStarted");
        void IRCBoatRaceTracking.OnPassedGate(int gateIndex, int lapIndex) => Print(gateIndex, lapIndex, name: "Tracking.OnPassedGate");
        void IRCBoatRaceTracking.OnPassFinishLine(int lapIndex) => Print(lapIndex, name: "Tracking.OnPassFinishLine");
        void IRCBoatRaceTracking.OnWonRace() => Print(name: "Tracking.OnWonRace");
        void IRCBoatRaceTracking.OnLostRace() => Print(name: "Tracking.OnLostRace");

        /// <summary>
        /// In the default scene the audio identifier is the boat's lower-case color, such as "red",
        /// set in Scene.Default.
        /// </summary>
        public void OnBoatLand(Transform transform, string audioIdentifier, float boatYSpeed) => Print(transform, audioIdentifier, boatYSpeed);
        public void OnBoatLift(Transform transform, string audioIdentifier, float boatYSpeed) => Print(transform, audioIdentifier, boatYSpeed);
        public void OnStartAcceleration(Transform transform, string audioIdentifier, float boatSpeed) => Print(transform, audioIdentifier, boatSpeed);
        public void OnStopAcceleration(Transform transform, string audioIdentifier, float boatSpeed) => Print(transform, audioIdentifier, boatSpeed);
        public void OnReachedMaxSpeed(Transform transform, string audioIdentifier) => Print(transform, audioIdentifier);
        public void OnReachedZeroSpeed(Transform transform, string audioIdentifier) => Print(transform, audioIdentifier);
        public void OnHasStoodStillForXSeconds(Transform transform, string audioIdentifier) => Print(transform, audioIdentifier);
        public void OnStartReverseAcceleration(Transform transform, string audioIdentifier, float boatSpeed) => Print(transform, audioIdentifier, boatSpeed);
        public void OnStopReverseAcceleration(Transform transform, string audioIdentifier, float boatSpeed) => Print(transform, audioIdentifier, boatSpeed);
        public void OnStartSideAcceleration(Transform transform, string audioIdentifier, float boatSpeed) => Print(transform, audioIdentifier, boatSpeed);
        public void OnStopSideAcceleration(Transform transform, string audioIdentifier, float boatSpeed) => Print(transform, audioIdentifier, boatSpeed);

        public void OnRCControllerRespawned(Vector3 position) => Print(position);
    }
}
