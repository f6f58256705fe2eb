/*
 * Runs a shared race for a set of RC boats over Photon, with raceInfo as the state every part
 * reads and writes. The owner of the race photon view moves raceInfo from PickGameMode to
 * Countdown and stamps server-time start and end, and writes raceInfo to the other peers through
 * OnPhotonSerializeView. Every peer, in TickClient, turns state changes into one-off setup calls,
 * counts down to Running and checks its own boat for a finish. A finish goes through two
 * callbacks: OnFinishRaceHost lets only the view owner rebroadcast a winner while Running, and
 * OnFinishRaceClient calls FinishRace. Start must run before Tick, and ownership of the race view
 * follows whoever grabs a controller while no other controller is held.
 */
using System.Collections.Generic;
using Bowser.Core;
using Bowser.Repulsion;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

namespace Bowser.RCVehicle
{
    /// <summary>
    /// The class that handles all logic with the race. Including start and stop,
    /// gameModes, winners etc.
    /// </summary>
    public sealed class RCRaceHandler : ILogicLifecycle<RCRaceHandler>, IPunObservable, IRCControllerGrabListener
    {
        // gets
        private CheckpointHandler checkpointHandler;
        private RCBoatPositionHandler positionHandler;
        private RCMenuController menuController;
        private RCControllerData[] controllers;
        private RCBoatFeatureData boatFeatureData;
        private IRCBoatTriggerHandler triggerHandler;
        private IRCBoatRaceTracking tracking;

        private RCGameModeSettings settings;

        // Game data
        private List<RCVehicleData> vehicles;
        /// <summary>
        /// Last state TickClient acted on; comparing it with raceInfo.raceState turns each change
        /// into one StartCountdown or StartRace call, whether the change was set locally or
        /// received from the view owner.
        /// </summary>
        private RaceState previousRaceState;
        /// <summary>
        /// Set once this peer has announced a finish for the current race, so UpdateRunningRace
        /// stops checking and resending every tick; StartRace clears it.
        /// </summary>
        private bool finishSentToHost;

        /// <summary>
        /// Limits the activation speed.
        /// </summary>
        private TimeIntervalLimit boatToBoatTriggerLimit = new TimeIntervalLimit(0.3f);

        /// <summary>
        /// Like boatToBoatTriggerLimit, a single instance serves the OnCollisionEnterBoat callbacks
        /// of every boat, so its 0.3 interval is shared across all boats rather than kept per boat.
        /// </summary>
        private TimeIntervalLimit boatImpactTrigerLimit = new TimeIntervalLimit(0.3f);

        /// <summary>
        /// Only builds the sub-handlers; nothing is registered or reset until Start. myBoatIndex is
        /// later taken from boatFeatureData.rcControllers but used to index the vehicles built from
        /// controllers, so the two arrays must list boats in the same order.
        /// </summary>
        public RCRaceHandler(RCControllerData[] controllers, RCBoatFeatureData boatFeatureData, IRCBoatTriggerHandler triggerHandler, PlayerManager playerManager, IRCBoatRaceTracking tracking)
        {
            this.controllers = controllers;
            this.boatFeatureData = boatFeatureData;
            this.triggerHandler = triggerHandler;
            this.tracking = tracking;

            this.positionHandler = new RCBoatPositionHandler(boatFeatureData.settings, boatFeatureData.raceInfo, boatFeatureData.rcControllers);
            this.checkpointHandler = new CheckpointHandler(boatFeatureData, triggerHandler, tracking);
            this.menuController = new RCMenuController(boatFeatureData.menuData, boatFeatureData, playerManager, triggerHandler, positionHandler, tracking);
        }

        public RCRaceHandler Start()
        {
            // setups
            this.settings = boatFeatureData.settings;
            // -1 means the local player holds no controller; UpdateRunningRace and FinishRace test
            // for it before using it as an index.
            boatFeatureData.raceInfo.myBoatIndex = -1;
            boatFeatureData.listenerArea.triggerHandler = triggerHandler;

            this.triggerHandler.OnSilentListeningAreaSounds();
            this.vehicles = new List<RCVehicleData>();

            for (var i = 0; i < controllers.Length; i++)
            {
                var vehicle = controllers[i].vehicle;
                // The boat's position in controllers is also its position in vehicles, which is
                // what myBoatIndex and every winner index refer to.
                vehicle.index = i;
                vehicle.SetCallbacks(OnCollisionEnterBoat);
                vehicle.repulsionCollider.onCollision += OnBoatToBoatCollision;
                vehicles.Add(vehicle);
            }

            // Other modules
            boatFeatureData.onFinishRaceHostRPC = OnFinishRaceHost;
            boatFeatureData.onFinishRaceClientRPC = OnFinishRaceClient;
            boatFeatureData.onOwnerChanged = OnPhotonOwnerChanged;
            // boatFeatureData becomes the owner-change callback target, and onOwnerChanged points
            // it at OnPhotonOwnerChanged.
            boatFeatureData.photonView.AddCallback<IOnPhotonViewOwnerChange>(boatFeatureData);

            // Routes this handler's OnPhotonSerializeView through the proxy; End stops the proxy
            // again.
            boatFeatureData.observableProxy.AddTarget(this);

            positionHandler.Start();
            checkpointHandler.Start();
            menuController.Start();

            // Set last, after every sub-handler has started, so the first Tick begins from
            // game-mode selection.
            boatFeatureData.raceInfo.raceState = RaceState.PickGameMode;

            return this;
        }

        public void End()
        {
            boatFeatureData.photonView.RemoveCallbackTarget(boatFeatureData);
            boatFeatureData.observableProxy.Stop();

            menuController.End();
            checkpointHandler.End();

            for (var i = 0; i < controllers.Length; i++)
            {
                controllers[i].vehicle.Clear();
            }
        }

        /// <summary>
        /// Sub-handlers tick first. TickHost runs before TickClient, so when the owner switches to
        /// Countdown its own TickClient sees the change and calls StartCountdown in the same frame.
        /// </summary>
        public void Tick()
        {
            // Games logic
            checkpointHandler.Tick();
            positionHandler.Tick();
            menuController.Tick();

            if (boatFeatureData.photonView.IsMine)
            {
                TickHost();
            }

            TickClient();
        }

        private void TickHost()
        {
            // The deadline is local Time.time, and only the view owner reaches this check.
            // Example: a duration of 30 started at Time.time 100 gives 130, and the first tick at
            // or after 130 returns to PickGameMode.
            if (boatFeatureData.raceInfo.isGameResetCountdownActive && boatFeatureData.raceInfo.gameResetAtTime <= Time.time)
            {
                ResetGameModeHost();
            }

            // StartRace clears raceSetThroughUI on the owner, so one menu choice starts one
            // countdown.
            if (boatFeatureData.raceInfo.raceState == RaceState.PickGameMode && boatFeatureData.raceInfo.raceSetThroughUI)
            {
                boatFeatureData.raceInfo.raceState = RaceState.Countdown;
                boatFeatureData.raceInfo.raceTimeHasBeenSet = true;

                // Both stamps are Photon server time, so every peer counts down to the same
                // moment. Example: ServerTimestamp 10000, countdown 3000 and race time 60000 give
                // start 13000 and end 73000.
                boatFeatureData.raceInfo.raceStartMillisecondTimestamp = PhotonNetwork.ServerTimestamp + settings.countdownTimeMilliseconds;
                boatFeatureData.raceInfo.raceEndMillisecondTimestamp = boatFeatureData.raceInfo.raceStartMillisecondTimestamp + settings.raceTimeMilliseconds;
            }
        }

        private void TickClient()
        {
            if (boatFeatureData.raceInfo.raceState != previousRaceState)
            {
                // Leaving Running for any state, whether Finished or a reset to PickGameMode,
                // stops the music and turns collision back on for every boat.
                if (previousRaceState == RaceState.Running)
                {
                    // This state means that we intentionally stop the race.
                    triggerHandler.OnStopMusic(controllers[0].transform);
                    SetAllBoatCollisions(true);
                }

                switch (boatFeatureData.raceInfo.raceState)
                {
                    case RaceState.Countdown:
                        StartCountdown();
                        break;
                    case RaceState.Running:
                        StartRace();
                        break;
                    default: break;
                }

                // Stored after the handlers run, so each change is handled once.
                previousRaceState = boatFeatureData.raceInfo.raceState;
            }

            switch (boatFeatureData.raceInfo.raceState)
            {
                case RaceState.Countdown:
                    // With start 13000, server time 12500 gives 500 and stays in Countdown. From
                    // 13000 on the value is 0 or less, each peer moves itself to Running, and the
                    // next TickClient sees the change and calls StartRace.
                    int countdownMilliseconds = boatFeatureData.raceInfo.raceStartMillisecondTimestamp - PhotonNetwork.ServerTimestamp;

                    // When the countdown reaches zero.
                    if (countdownMilliseconds <= 0)
                    {
                        boatFeatureData.raceInfo.raceState = RaceState.Running;
                    }

                    break;

                case RaceState.Running:
                    UpdateRunningRace();
                    break;
                default: break;
            }
        }

        /// <summary>
        /// Each tick, grabbed boats get collisions and released boats lose them; after that the
        /// local boat, if there is one, is checked once for a finish.
        /// </summary>
        private void UpdateRunningRace()
        {
            // To avoid people colliding with boats that are inactive
            foreach (var controller in controllers)
            {
                // Toggling only when the state and the grab disagree avoids resetting physics,
                // surface effects and material every tick.
                if (controller.grabbableData.IsGrabbed && IsBoatCollisionEnabled(controller) == false)
                {
                    SetBoatCollision(true, controller);
                }
                else if (IsBoatCollisionEnabled(controller) && !controller.grabbableData.IsGrabbed)
                {
                    SetBoatCollision(false, controller);
                }
            }

            // A player without a boat never announces a finish, and a peer that already announced
            // waits for StartRace to clear finishSentToHost.
            if (boatFeatureData.raceInfo.myBoatIndex == -1 || finishSentToHost)
            {
                return;
            }

            var myVehicle = vehicles[boatFeatureData.raceInfo.myBoatIndex];
            var soundPosition = boatFeatureData.menuData.transform.position;

            switch (boatFeatureData.raceInfo.gameMode)
            {
                case GameMode.Race:
                    // Example: with numOfLaps 3, the tick where lap reaches 3 plays the win cue
                    // and sends this boat's own index as the winner.
                    if (myVehicle.lap >= settings.numOfLaps)
                    {
                        triggerHandler.OnYouWonRace(soundPosition);
                        finishSentToHost = true;
                        // RpcTarget.All delivers this to every peer, including the sender.
                        boatFeatureData.photonView.RPC("BowserOnSendFinishRaceToHostRPC", RpcTarget.All, boatFeatureData.raceInfo.myBoatIndex);
                        return;
                    }

                    break;
                case GameMode.OneRing:
                    if (myVehicle.points >= settings.winAtNumOfPoints)
                    {
                        triggerHandler.OnYouWonRace(soundPosition);
                        finishSentToHost = true;
                        boatFeatureData.photonView.RPC("BowserOnSendFinishRaceToHostRPC", RpcTarget.All, boatFeatureData.raceInfo.myBoatIndex);
                        return;
                    }

                    break;
                case GameMode.ManyRings:
                    // Time left against the shared end stamp. With end 73000 and server time 73010
                    // this is -10, and the race is decided on this tick.
                    var raceTimeMilliseconds = boatFeatureData.raceInfo.raceEndMillisecondTimestamp - PhotonNetwork.ServerTimestamp;

                    if (raceTimeMilliseconds <= 0)
                    {
                        // The boat with the most points wins; on equal points each player names their own.
                        var winnerBoatIndex = boatFeatureData.raceInfo.myBoatIndex;
                        // Example: points [3,5,5] with myBoatIndex 2 keeps 2, because no score is
                        // strictly higher. With myBoatIndex 0, index 1 takes over at 5 and index 2
                        // does not replace it.
                        for (var i = 0; i < vehicles.Count; i++)
                        {
                            if (vehicles[i].points > vehicles[winnerBoatIndex].points)
                            {
                                winnerBoatIndex = i;
                            }
                        }

                        if (winnerBoatIndex == boatFeatureData.raceInfo.myBoatIndex)
                        {
                            triggerHandler.OnYouWonRace(soundPosition);
                        }
                        // Unlike the other modes, every peer with a boat reaches this point when
                        // time runs out, and each sends the winner from its own count.
                        finishSentToHost = true;
                        boatFeatureData.photonView.RPC("BowserOnSendFinishRaceToHostRPC", RpcTarget.All, winnerBoatIndex);
                        return;
                    }

                    break;
                default:
                    BowserLog.LogError($"Unhandled {nameof(GameMode)} {boatFeatureData.raceInfo.gameMode}.");
                    break;
            }
        }

        private void StartCountdown()
        {
            foreach (var vehicle in vehicles)
            {
                // Only vehicles this peer owns, or every vehicle in offline mode, are zeroed,
                // because each owner sends lap, points and nextGate to the others through
                // RCVehicleData.
                if (vehicle.IsMine)
                {
                    vehicle.lap = 0;
                    vehicle.points = 0;
                    vehicle.nextGate = 0;
                }
            }

            // Every boat goes inert for the countdown; StartRace turns collisions back on for the
            // grabbed ones only.
            SetAllBoatCollisions(false);
            ResetOwnedBoatsToStart();
        }

        private void ResetOwnedBoatsToStart()
        {
            foreach (var controller in controllers)
            {
                // Only boats owned by this peer are moved. Velocities are zeroed so a boat does
                // not drift off its restored start pose.
                if (controller.vehicle.networkOwnedObject.IsMine)
                {
                    var physics = controller.vehicle.physics;
                    var rigidbody = physics.myRigidbody;
                    var modelTransform = rigidbody.transform;

                    modelTransform.localPosition = controller.vehicle.localStartPosition;
                    modelTransform.localRotation = controller.vehicle.localStartRotation;
                    rigidbody.velocity = Vector3.zero;
                    rigidbody.angularVelocity = Vector3.zero;
                }
            }
        }

        private void SetAllBoatCollisions(bool collisionsEnabled)
        {
            foreach (var controller in controllers)
            {
                SetBoatCollision(collisionsEnabled, controller);
            }
        }

        /// <summary>
        /// Turning off stops physics contact, forces the synced rigidbody kinematic and disables
        /// the repulsion collider; turning on reverses all three. In both directions every surface
        /// effect is driven from its current state to None.
        /// </summary>
        private void SetBoatCollision(bool collisionsEnabled, RCControllerData controller)
        {
            controller.vehicle.physics.myRigidbody.detectCollisions = collisionsEnabled;
            controller.vehicle.rigidbodySyncView.ForceKinematic(!collisionsEnabled);
            controller.vehicle.repulsionCollider.collider.enabled = collisionsEnabled;

            foreach (var surfaceStateEffect in controller.vehicle.surfaceStateEffects)
            {
                surfaceStateEffect.OnSurfaceStateChanged(surfaceStateEffect.surfaceState, RCVehiclePhysicsData.SurfaceState.None);
            }

            // _Disabled is 1 only when collisions are off and the controller is not held, so a
            // held boat never looks disabled. Renderer.material gives this renderer its own
            // material instance, so only this boat is affected.
            controller.vehicle.boatRenderer.material.SetInt("_Disabled", collisionsEnabled || controller.grabbableData.IsGrabbed ? 0 : 1);
        }

        /// <summary>
        /// Reads detectCollisions alone; SetBoatCollision keeps it in step with the other toggles.
        /// </summary>
        private bool IsBoatCollisionEnabled(RCControllerData controller)
        {
            return controller.vehicle.physics.myRigidbody.detectCollisions;
        }

        private void StartRace()
        {
            // To avoid people colliding with boats that are inactive
            foreach (var controller in controllers)
            {
                // Boats not held stay inert from the countdown; UpdateRunningRace keeps this in
                // step as grabs change during the race.
                if (controller.grabbableData.IsGrabbed)
                {
                    SetBoatCollision(true, controller);
                }
            }

            // start race
            triggerHandler.OnRaceStart(boatFeatureData.menuData.transform.position);
            triggerHandler.OnStartMusic(controllers[0].transform);

            // Cleared on every peer when a race starts, and finishSentToHost is rearmed so this
            // race's finish can be announced.
            boatFeatureData.raceInfo.raceTimeHasBeenSet = false;
            finishSentToHost = false;

            if (boatFeatureData.photonView.IsMine)
            {
                // Only the view owner starts checkpoint tracking.
                checkpointHandler.StartRaceHost();

                // Reset race state to avoid infinite countdown lock
                boatFeatureData.raceInfo.raceSetThroughUI = false;
            }
        }

        /// <summary>
        /// Records the winner and plays the finish cue. A player with a boat is then tracked as won
        /// or lost, and a loser also hears the lost cue; a player without a boat hears the win cue.
        /// </summary>
        private void FinishRace(int winnerBoatIndex)
        {
            boatFeatureData.raceInfo.winnerBoatIndex = winnerBoatIndex;
            var soundPosition = boatFeatureData.menuData.transform.position;
            triggerHandler.OnRaceFinish(soundPosition);

            var myBoatIndex = boatFeatureData.raceInfo.myBoatIndex;

            if (myBoatIndex != -1)
            {
                if (winnerBoatIndex != myBoatIndex)
                {
                    triggerHandler.OnYouLostRace(soundPosition);
                    tracking.OnLostRace();
                }
                else
                {
                    tracking.OnWonRace();
                }
            }
            else
            {
                triggerHandler.OnYouWonRace(soundPosition);
            }

            checkpointHandler.FinishRace();
            // Finished makes the next TickClient leave Running, which stops the music and restores
            // collisions for all boats.
            boatFeatureData.raceInfo.raceState = RaceState.Finished;
        }

        /// <summary>
        /// Runs wherever the callback fires, but only the view owner, and only while Running,
        /// passes the winner on to all peers.
        /// </summary>
        private void OnFinishRaceHost(int boatIndex)
        {
            if (boatFeatureData.raceInfo.raceState != RaceState.Running || !boatFeatureData.photonView.IsMine)
            {
                return;
            }

            boatFeatureData.photonView.RPC("BowserOnGetFinishRaceFromHostRPC", RpcTarget.All, boatIndex);
        }

        /// <summary>
        /// FinishRace sets Finished, so further calls return early while the state stays there.
        /// </summary>
        private void OnFinishRaceClient(int boatIndex)
        {
            if (boatFeatureData.raceInfo.raceState != RaceState.Running)
            {
                return;
            }

            FinishRace(boatIndex);
        }

        // collision handling
        private void OnBoatToBoatCollision(RepulsionColliderData repulsionColliderData)
        {
            // Impact speed and collider are taken from the repulsion collider data passed in; one
            // limiter covers every boat.
            if (boatToBoatTriggerLimit.CanRun(Time.time))
            {
                triggerHandler.OnBoatImpact(repulsionColliderData.transform, repulsionColliderData.rigidbody.velocity.magnitude, repulsionColliderData.collider);
            }
        }

        private void OnCollisionEnterBoat(RCVehicleData vehicle, Collision collision)
        {
            if (boatImpactTrigerLimit.CanRun(Time.time))
            {
                var velocity = vehicle.physics.myRigidbody.velocity;
                triggerHandler.OnBoatImpact(vehicle.transform, velocity.magnitude, collision.collider);
            }
        }

        /// <summary>
        /// Write and read order must match: state, time-set flag, start, end. Only the owner
        /// writes, so a non-owner's raceState is overwritten by each update, including a Running it
        /// set itself at countdown zero.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(boatFeatureData.raceInfo.raceState);
                stream.SendNext(boatFeatureData.raceInfo.raceTimeHasBeenSet);
                stream.SendNext(boatFeatureData.raceInfo.raceStartMillisecondTimestamp);
                stream.SendNext(boatFeatureData.raceInfo.raceEndMillisecondTimestamp);
            }
            else
            {
                boatFeatureData.raceInfo.raceState = (RaceState)stream.ReceiveNext();
                boatFeatureData.raceInfo.raceTimeHasBeenSet = (bool)stream.ReceiveNext();
                boatFeatureData.raceInfo.raceStartMillisecondTimestamp = (int)stream.ReceiveNext();
                boatFeatureData.raceInfo.raceEndMillisecondTimestamp = (int)stream.ReceiveNext();
            }
        }

        /// <summary>
        /// Gaining ownership while no controller is held starts the inactivity reset. Losing
        /// ownership drops the countdown, because a Time.time deadline is only checked by the
        /// owner's TickHost.
        /// </summary>
        private void OnPhotonOwnerChanged(Player newOwner, Player previousOwner)
        {
            if (newOwner.IsLocal && !TryGetGrabbedController(out _))
            {
                StartGameModeResetCountdownHost();
            }
            else if (previousOwner.IsLocal)
            {
                CancelGameModeResetCountdown();
            }
        }

        /// <summary>
        /// Cancels a pending reset if this peer owns the race, records the grabbed controller's
        /// index as myBoatIndex, and takes ownership only when no other controller is held;
        /// otherwise ownership stays where it is.
        /// </summary>
        public void OnLocalPlayerGrabController(RCControllerData controller)
        {
            if (boatFeatureData.networkOwnedObject.IsMine && boatFeatureData.raceInfo.isGameResetCountdownActive)
            {
                CancelGameModeResetCountdown();
            }

            var allDropped = true;

            // The grabbed controller itself goes to the first branch, so allDropped reflects only
            // the others. Example: grabbing index 1 while 0 and 2 are free sets myBoatIndex 1 and
            // transfers ownership here.
            for (var i = 0; i < boatFeatureData.rcControllers.Length; i++)
            {
                if (boatFeatureData.rcControllers[i] == controller)
                {
                    boatFeatureData.raceInfo.myBoatIndex = i;
                }
                else if (boatFeatureData.rcControllers[i].grabbableData.IsGrabbed)
                {
                    allDropped = false;
                }
            }

            if (allDropped)
            {
                boatFeatureData.photonView.TransferOwnership(PhotonNetwork.LocalPlayer);
            }
        }

        /// <summary>
        /// Only the owner passes ownership on, to the owner of the first controller still grabbed.
        /// If none is grabbed, it keeps ownership and starts the inactivity reset.
        /// </summary>
        public void OnLocalPlayerReleaseController(RCControllerData controller)
        {
            boatFeatureData.raceInfo.myBoatIndex = -1;

            if (!boatFeatureData.networkOwnedObject.IsMine)
            {
                return;
            }

            if (TryGetGrabbedController(out var grabbedController))
            {
                boatFeatureData.photonView.TransferOwnership(grabbedController.grabbableData.photonView.Owner);
            }
            else
            {
                StartGameModeResetCountdownHost();
            }
        }

        // End of user inputs
        private void StartGameModeResetCountdownHost()
        {
            boatFeatureData.raceInfo.isGameResetCountdownActive = true;
            // A new call overwrites any earlier deadline.
            boatFeatureData.raceInfo.gameResetAtTime = Time.time + boatFeatureData.settings.resetGameModeAfterInactivityDuration;
        }

        private void CancelGameModeResetCountdown()
        {
            boatFeatureData.raceInfo.isGameResetCountdownActive = false;
        }

        /// <summary>
        /// Only the state and the countdown flag change here; per-boat progress is zeroed at the
        /// next StartCountdown.
        /// </summary>
        private void ResetGameModeHost()
        {
            boatFeatureData.raceInfo.raceState = RaceState.PickGameMode;
            boatFeatureData.raceInfo.isGameResetCountdownActive = false;
        }

        /// <summary>
        /// Returns the first grabbed controller in controllers order, or null and false when none
        /// is held.
        /// </summary>
        private bool TryGetGrabbedController(out RCControllerData controller)
        {
            foreach (var candidate in controllers)
            {
                if (candidate.grabbableData.IsGrabbed)
                {
                    controller = candidate;
                    return true;
                }
            }

            controller = null;
            return false;
        }
    }
}
