/*
 * Runs the checkpoint and ring logic on every client. Start builds lookups and registers
 * callbacks, and then Tick runs repeatedly: TickHost runs only on the owner of the photon view,
 * and TickClient runs everywhere. When TickClient sees a race start, SetupCheckpoints loads either
 * the normal gate set or the point ring set and rebuilds three flag lists indexed by
 * checkpoint.index. Trigger hits by the local boat change those flags, and UpdateCheckpoint turns
 * them into visibility and ring sounds. In ring modes the host schedules spawns and despawns by
 * server time, grabs reach other clients by RPC, and active flags are streamed by
 * OnPhotonSerializeView.
 */
using Photon.Pun;
using System.Collections.Generic;
using System.Diagnostics;
using System;
using UnityEngine;

namespace Bowser.RCVehicle
{

    /// <summary>
    /// This is not a MonoBehaviour. It is constructed with its dependencies, and Start must run
    /// before Tick, StartRaceHost or any Photon callback, because Start creates every list and
    /// dictionary the other methods use.
    /// </summary>
    public class CheckpointHandler : ILogicLifecycle<CheckpointHandler>, IPunObservable
    {

        //
        // Behaviour

        private RCBoatFeatureData boatFeatureData;
        private IRCBoatTriggerHandler triggerHandler;
        private IRCBoatRaceTracking tracking;
        private RCGameModeSettings settings;

        /// <summary>
        /// Keyed by Collider.GetInstanceID of each checkpoint's trigger collider. Only the current
        /// set is present, because SetupCheckpoints clears the dictionary.
        /// </summary>
        private Dictionary<int, CheckpointData> colliderIDToCheckpointLookup;
        /// <summary>
        /// Every collider under each vehicle, including inactive children, maps to that vehicle, so
        /// a hit on any part of the boat counts.
        /// </summary>
        private Dictionary<int, RCVehicleData> colliderIDToVehicleLookup;
        /// <summary>
        /// These are parallel flags per checkpoint index. isCheckpointActivePrevious holds what
        /// UpdateCheckpoint last applied and is used only to detect spawns and despawns for sounds.
        /// </summary>
        private List<bool> isCheckpointActive, isCheckpointActivePrevious, isCheckpointCleared;

        /// <summary>
        /// Values seen on the previous TickClient, so the code reacts only to changes.
        /// </summary>
        private bool raceWasRunning, localPlayerWasParticipating;
        private GameMode previousGameMode;



        //
        // References

        private CheckpointData[] checkpoints;
        /// <summary>
        /// Built in the order of boatFeatureData.rcControllers. TickClient indexes this list with
        /// raceInfo.myBoatIndex.
        /// </summary>
        private List<RCVehicleData> vehicles;
        /// <summary>
        /// Starts at 0, so a local player already on boat 0 does not trigger the nextGate rebuild
        /// on the first tick.
        /// </summary>
        private int boatIndexPrevious;
        /// <summary>
        /// Host-side schedules in PhotonNetwork.ServerTimestamp milliseconds, consumed by TickHost.
        /// Entries are removed by swapping with the last one, so order is not kept.
        /// </summary>
        private List<CheckpointEventTimes> checkpointSpawnTimes, checkpointKillTimes;



        //
        // Animator

        private int showAnimHash;

        /// <summary>
        /// Gap between starting the show animation of one normal gate and the next.
        /// </summary>
        private int shortDelayMilliseconds = 150;  // Can be inspector serialized.

        /// <summary>
        /// Server timestamp in milliseconds at which the Wait state lets the next gate animate.
        /// </summary>
        private float timeToAnimateNextCheckpoint;

        private CheckpointAnimationState checkpointAnimationState;
        /// <summary>
        /// None idles, Animate shows one gate, and Wait holds until timeToAnimateNextCheckpoint.
        /// </summary>
        enum CheckpointAnimationState
        {
            None, Animate, Wait
        }

        /// <summary>
        /// Index into checkpointsNormalMode of the gate that the next Animate step shows.
        /// </summary>
        private int currentCheckpointAnimating;



        //
        // Constructors

        public CheckpointHandler(RCBoatFeatureData boatFeatureData, IRCBoatTriggerHandler triggerHandler, IRCBoatRaceTracking tracking)
        {
            this.boatFeatureData = boatFeatureData;
            this.triggerHandler = triggerHandler;
            this.tracking = tracking;
        }

        public CheckpointHandler Start()
        {
            settings = boatFeatureData.settings;

            //
            // Setup vehicles

            colliderIDToCheckpointLookup = new Dictionary<int, CheckpointData>();
            colliderIDToVehicleLookup = new Dictionary<int, RCVehicleData>();
            isCheckpointActive = new List<bool>();
            isCheckpointActivePrevious = new List<bool>();
            isCheckpointCleared = new List<bool>();
            vehicles = new List<RCVehicleData>();
            foreach (RCControllerData controller in boatFeatureData.rcControllers)
            {
                RCVehicleData vehicle = controller.vehicle;
                vehicles.Add(vehicle);

                foreach (Collider collider in vehicle.GetComponentsInChildren<Collider>(true))
                {
                    colliderIDToVehicleLookup[collider.GetInstanceID()] = vehicle;
                }

                // Needs to sync things like Velocity and Angular velocity, for when a player leaves and a new player takes over.
                vehicle.observableProxy.AddTarget(vehicle);
            }



            //
            // Setup race checkpoints

            checkpoints = new CheckpointData[0];
            // Point-mode rings stay hidden until a ring race calls SetupCheckpoints, which enables
            // them again.
            foreach (CheckpointData checkpoint in boatFeatureData.checkpointsPointMode)
            {
                checkpoint.gameObject.SetActive(false);
            }
            checkpointSpawnTimes = new List<CheckpointEventTimes>();
            checkpointKillTimes = new List<CheckpointEventTimes>();



            //
            // Callbacks

            boatFeatureData.observableProxy.AddTarget(this);
            // BowserOnTakeRingRPC on the feature data forwards to OnTakeRingRPC through this
            // delegate. The proxy registration above feeds OnPhotonSerializeView.
            boatFeatureData.onTakeRingRPC = OnTakeRingRPC;



            //
            // Animator
            showAnimHash = Animator.StringToHash("Show");



            // Returns itself so the call can be chained after the constructor.
            return this;
        }

        public void End()
        {
            foreach (RCVehicleData vehicle in vehicles)
            {
                vehicle.observableProxy.Stop();
            }
        }



        //
        // Lifecycle

        public void StartRaceHost()
        {
            // Host entry point for a new round, which drops schedules left from an earlier round.
            // It reads checkpoints, so the matching set must already be loaded by OnRaceStarted.
            checkpointSpawnTimes.Clear();
            checkpointKillTimes.Clear();

            //
            // Disable above the first checkpoint after a delay

            if (boatFeatureData.raceInfo.gameMode != GameMode.Race && settings.ringLifetimeMilliseconds > 0)
            {
                // Register to despawn and delete the first checkpoint.
                checkpointKillTimes.Add(new CheckpointEventTimes
                {
                    ringIndex = 0,
                    timestamp = PhotonNetwork.ServerTimestamp + settings.ringLifetimeMilliseconds
                });
            }

            //
            // Start many rings mode additional rings.

            if (boatFeatureData.raceInfo.gameMode == GameMode.ManyRings)
            {
                // All extra rings share one spawn time, so their lifetimes end together.
                int spawnTime = PhotonNetwork.ServerTimestamp;
                // Starts at numOfRingsInManyMode - 2 and counts down to 0, giving
                // numOfRingsInManyMode - 1 passes. With 5 it runs i = 3, 2, 1, 0 for four rings,
                // besides ring 0 that OnRaceStarted enabled.
                for (int i = boatFeatureData.settings.numOfRingsInManyMode - 1 - 1; i >= 0; i--)
                {
                    // Integer Random.Range excludes its upper bound, so the index falls between 0
                    // and Length - 1. Two passes may pick the same index, which reactivates that
                    // ring and adds another kill time.
                    int randomIndex = UnityEngine.Random.Range(0, checkpoints.Length);
                    ActivateCheckpointHost(randomIndex, spawnTime);
                }
            }
        }

        /// <summary>
        /// Sets the flags back to only the first checkpoint active and drops all host schedules.
        /// </summary>
        public void FinishRace()
        {
            Reset();
        }



        //
        // OneRing mode has State for resetting it.

        public void Tick()
        {
            // Host work runs first, so anything it activates this tick is drawn by TickClient in
            // the same tick.
            if (boatFeatureData.photonView.IsMine)
            {
                TickHost();
            }
            TickClient();
        }

        /// <summary>
        /// Fires due spawn and despawn events. An event is due once its timestamp minus the current
        /// server time is zero or below.
        /// </summary>
        private void TickHost()
        {
            //
            // Find checkpoints to spawn up.

            for (int i = 0; i < checkpointSpawnTimes.Count; i++)
            {
                CheckpointEventTimes spawnEvent = checkpointSpawnTimes[i];
                // Comparing the difference rather than the two values keeps working when the int
                // server timestamp wraps past its maximum, because unchecked subtraction wraps as
                // well.
                if (spawnEvent.timestamp - PhotonNetwork.ServerTimestamp <= 0)
                {
                    // Passing the scheduled time rather than the current time keeps the ring's
                    // lifetime measured from when it was due, even if this tick runs late.
                    ActivateCheckpointHost(spawnEvent.ringIndex, spawnEvent.timestamp);

                    // Fast remove from list.
                    checkpointSpawnTimes[i] = checkpointSpawnTimes[checkpointSpawnTimes.Count - 1];
                    checkpointSpawnTimes.RemoveAt(checkpointSpawnTimes.Count - 1);
                    // The last entry now sits at i, so stepping back rechecks it. With [A, B, C]
                    // and A due, the list becomes [C, B] and C is checked next.
                    i--;
                }
            }



            //
            // Find checkpoints to spawn down.

            for (int i = 0; i < checkpointKillTimes.Count; i++)
            {
                CheckpointEventTimes killEvent = checkpointKillTimes[i];
                if (killEvent.timestamp - PhotonNetwork.ServerTimestamp <= 0)
                {
                    // Also removes this kill time from the list.
                    DeactivateCheckpoint(killEvent.ringIndex, cleared: false, -1);
                    // Stops at the first due kill because DeactivateCheckpoint removes entries
                    // from this list while it is being walked. Any other due kills wait for later
                    // ticks.
                    break; // This might lag behind a bit, but this seems the best and most likely to work.
                }
            }
        }

        /// <summary>
        /// Runs on every client, the host included. It follows race-state changes, keeps the local
        /// player's gate flags in step, applies all flags to the scene and steps the gate show
        /// animation.
        /// </summary>
        private void TickClient()
        {
            //
            // Disable race checkpoints outside race mode, and enable them in race
            bool raceIsRunning = boatFeatureData.raceInfo.raceState == RaceState.Countdown || boatFeatureData.raceInfo.raceState == RaceState.Running;
            // Countdown already counts as running, so gates are loaded and animated in before the
            // start.
            if (raceIsRunning != raceWasRunning)
            {
                if (raceIsRunning)
                {
                    OnRaceStarted();
                }
                else
                {
                    OnRaceFinished();
                }
                raceWasRunning = raceIsRunning;
            }



            // A negative boat index means the local player is only watching.
            bool localPlayerParticipatingInRace = boatFeatureData.raceInfo.myBoatIndex >= 0;



            //
            // Ensure all checkpoints are updated to no longer be cleared after race reset, if the player is not participating.

            if (boatFeatureData.raceInfo.gameMode == GameMode.Race &&
                raceIsRunning &&
                localPlayerParticipatingInRace != localPlayerWasParticipating)
            {
                // Only leaving participation is acted on here. Joining changes the boat index, and
                // the nextGate rebuild below handles it.
                if (!localPlayerParticipatingInRace)
                {
                    SetNormalRaceCheckpointsIntoViewerMode();
                }
                // Updated only while a Race is running, so a change made between races is handled
                // on the next running tick.
                localPlayerWasParticipating = localPlayerParticipatingInRace;
            }



            //
            // Update Race Checkpoints for the Local Player

            if (localPlayerParticipatingInRace && boatFeatureData.raceInfo.gameMode == GameMode.Race)
            {
                //
                // Set all checkpoints up to the player's next gate as cleared and inactive, to handle spectator mode.

                if (boatIndexPrevious != boatFeatureData.raceInfo.myBoatIndex)
                {
                    // Runs when the local player switches boats and rebuilds the flags from that
                    // vehicle's nextGate. With 5 gates and nextGate 2, gates 0 and 1 become
                    // cleared, gate 2 becomes active, and gates 3 and 4 become neither.
                    RCVehicleData vehicle = vehicles[boatFeatureData.raceInfo.myBoatIndex];
                    int i, count = isCheckpointCleared.Count;
                    for (i = 0; i < count; i++)
                    {
                        if (i < vehicle.nextGate)
                        {
                            isCheckpointCleared[i] = true;
                            isCheckpointActive[i] = false;
                        }
                        else if (i == vehicle.nextGate)
                        {
                            isCheckpointCleared[i] = false;
                            isCheckpointActive[i] = true;
                        }
                        else
                        {
                            isCheckpointCleared[i] = false;
                            isCheckpointActive[i] = false;
                        }
                    }
                }
            }
            // Recorded on every tick in every mode, so a boat change made outside a Race does not
            // cause a rebuild later.
            boatIndexPrevious = boatFeatureData.raceInfo.myBoatIndex;



            //
            // Update state.

            UpdateAllCheckpoints();



            //
            // Animate


            switch (checkpointAnimationState)
            {
                // Shows one gate, advances the index with wrap-around and waits
                // shortDelayMilliseconds. AnimateInNormalRaceCheckpoints starts at the last gate,
                // so with 3 gates the order is 2, 0, 1.
                case CheckpointAnimationState.Animate:

                    boatFeatureData.checkpointsNormalMode[currentCheckpointAnimating].animator.SetBool(showAnimHash, true);
                    currentCheckpointAnimating++;
                    if (currentCheckpointAnimating == boatFeatureData.checkpointsNormalMode.Length)
                    {
                        currentCheckpointAnimating = 0;
                    }

                    timeToAnimateNextCheckpoint = PhotonNetwork.ServerTimestamp + shortDelayMilliseconds;
                    checkpointAnimationState = CheckpointAnimationState.Wait;

                    break;
                case CheckpointAnimationState.Wait:

                    if (PhotonNetwork.ServerTimestamp >= timeToAnimateNextCheckpoint)
                    {
                        // Stops once the index reaches the last gate, which the first Animate step
                        // already showed. With 3 gates, after gate 1 is shown the index is 2 and
                        // the state goes to None. With one gate the index wraps to 0, which is
                        // also the last, so it stops after one show.
                        if (currentCheckpointAnimating == boatFeatureData.checkpointsNormalMode.Length - 1)
                        {
                            checkpointAnimationState = CheckpointAnimationState.None;
                        }
                        else
                        {
                            checkpointAnimationState = CheckpointAnimationState.Animate;
                        }
                    }

                    break;
                case CheckpointAnimationState.None:
                    // Idle
                    break;
                default:
                    // Reached only for a value outside the three enum members.
                    UnityEngine.Debug.LogError(string.Format("Unused CheckpointAnimationState {0}.", checkpointAnimationState));
                    break;
            }





        }

        /// <summary>
        /// Viewer mode for non-participants: every gate is active and none is cleared, and the
        /// result is applied to the scene at once.
        /// </summary>
        private void SetNormalRaceCheckpointsIntoViewerMode()
        {
            for (int i = 0; i < isCheckpointActive.Count; i++)
            {
                isCheckpointCleared[i] = false;
                isCheckpointActive[i] = true;
            }
            UpdateAllCheckpoints();
        }



        //
        // Action responses

        private void OnCheckpointTriggerEnter(Collider checkpointCollider, Collider otherCollider)
        {
            // Called by a checkpoint's ColliderProxy, subscribed in SetupCheckpoints. It ignores
            // colliders outside the current set, inactive checkpoints, non-vehicle colliders and
            // other players' boats, so each client scores only its own boat.
            if (!colliderIDToCheckpointLookup.TryGetValue(checkpointCollider.GetInstanceID(), out CheckpointData checkpoint))
            {
                return;
            }
            if(!isCheckpointActive[checkpoint.index])
            {
                return;
            }

            if (!colliderIDToVehicleLookup.TryGetValue(otherCollider.GetInstanceID(), out RCVehicleData player))
            {
                return;
            }
            if (boatFeatureData.raceInfo.myBoatIndex != player.index)
            {
                return;
            }

            switch (boatFeatureData.raceInfo.gameMode)
            {
                case GameMode.Race:

                    // The last checkpoint is the finish line. Crossing it clears every flag and
                    // reports the pass, but the lap counts only in Running, not during Countdown.
                    if (checkpoint.index == checkpoints.Length - 1)
                    {
                        for (int i = 0; i < isCheckpointCleared.Count; i++)
                        {
                            isCheckpointCleared[i] = false;
                            isCheckpointActive[i] = false;
                            UpdateCheckpoint(i);
                        }
                        triggerHandler.OnPassedFinishline(checkpoint.transform.position);

                        if (boatFeatureData.raceInfo.raceState == RaceState.Running)
                        {
                            // Hits the finish line.
                            player.lap++;
                            tracking.OnPassFinishLine(player.lap);
                        }
                    }
                    else
                    {
                        triggerHandler.OnPassedGate(checkpoint.transform.position);

                        // Passes a gate.
                        tracking.OnPassedGate(checkpoint.index, player.lap);
                        DeactivateCheckpoint(checkpoint.index, cleared: true, player.index);
                    }

                    // Setup for the next gate.
                    player.nextGate = (checkpoint.index + 1) % checkpoints.Length;
                    // The modulo above wraps the finish line back to gate 0: with 5 checkpoints,
                    // index 4 gives nextGate 0 and index 1 gives 2. ActivateCheckpointHost runs
                    // here on whichever client drives the boat, and in Race mode it adds no kill
                    // time.
                    ActivateCheckpointHost(player.nextGate, spawnTime: PhotonNetwork.ServerTimestamp);

                    break;
                case GameMode.OneRing: // Fallthrough
                case GameMode.ManyRings:
                    // Grab the ring!
                    triggerHandler.OnYouGotRing(player.index, checkpoint.transform.position);
                    // Points come from the checkpoint's own numOfPoints. DeactivateCheckpoint then
                    // tells the other clients and, on the host, schedules the next ring.
                    player.points += checkpoint.numOfPoints;
                    DeactivateCheckpoint(checkpoint.index, cleared: true, player.index);
                    break;
                // Hits in GameMode.None are ignored.
                case GameMode.None:
                    break;
                default:
                    BowserLog.LogError(string.Format("Unhandled GameMode {0}.", boatFeatureData.raceInfo.gameMode));
                    break;
            }
        }



        //
        // State and checkpoint sync


        /// <summary>
        /// Updates objects and colliders based on the actual state in data.
        /// </summary>
        private void UpdateCheckpoint(int index)
        {
            CheckpointData checkpoint = checkpoints[index];
            bool isCheckpointActive = this.isCheckpointActive[index];
            // Cleared visuals exist only in Race. In ring modes a grabbed ring shows as inactive,
            // not cleared.
            bool isCheckpointCleared = boatFeatureData.raceInfo.gameMode == GameMode.Race ? this.isCheckpointCleared[index] : false;

            foreach (GameObject go in checkpoint.activeObjects)
            {
                go.SetActive(isCheckpointActive);
            }
            foreach (GameObject go in checkpoint.clearedObjects)
            {
                go.SetActive(isCheckpointCleared);
            }
            foreach (GameObject go in checkpoint.inactiveObjects)
            {
                // The active and inactive groups are always set opposite to each other.
                go.SetActive(!isCheckpointActive);
            }

            
            //
            // Sound

            bool isCheckpointActivePrevious = this.isCheckpointActivePrevious[index];
            // Ring sounds play only when the active flag differs from what was last applied. Going
            // from false to true plays OnRingSpawn once, and repeated calls stay silent.
            if ((boatFeatureData.raceInfo.gameMode == GameMode.OneRing || boatFeatureData.raceInfo.gameMode == GameMode.ManyRings) &&
                isCheckpointActivePrevious != isCheckpointActive)
            {
                if (isCheckpointActive)
                {
                    triggerHandler.OnRingSpawn(checkpoint.transform.position);
                }
                else
                {
                    triggerHandler.OnRingDespawn(checkpoint.transform.position);
                }
            }
            // Stored in every mode, so switching modes does not replay an old spawn or despawn
            // sound.
            this.isCheckpointActivePrevious[index] = isCheckpointActive;
        }



        private void UpdateAllCheckpoints()
        {
            for (int i = 0; i < checkpoints.Length; i++)
            {
                UpdateCheckpoint(i);
            }
        }

        /// <summary>
        /// Switches the loaded checkpoint set. Old handlers are removed first so gates from the
        /// previous set stop calling OnCheckpointTriggerEnter. The flag lists are rebuilt to the
        /// new length, so any index from an earlier set becomes invalid.
        /// </summary>
        private void SetupCheckpoints(CheckpointData[] newCheckpoints)
        {
            //
            // Deregister old checkpoints and disable them.
            for (int i = 0, count = checkpoints.Length; i < count; i++)
            {
                var oldCheckpoint = checkpoints[i];

                oldCheckpoint.colliderProxy.onTriggerEnter -= OnCheckpointTriggerEnter;
                oldCheckpoint.gameObject.SetActive(false);
            }



            //
            // Setup new array of checkpoints, and enable the relevant checkpoints.

            checkpoints = newCheckpoints;
            isCheckpointActive.Clear();
            isCheckpointActivePrevious.Clear();
            isCheckpointCleared.Clear();
            colliderIDToCheckpointLookup.Clear();
            for (int i = 0, count = checkpoints.Length; i < count; i++)
            {
                var checkpoint = checkpoints[i];
                // index ties the checkpoint to its slot in the flag lists, and trigger hits use it
                // for lookups.
                checkpoint.index = i;


                //
                // Register and enable delegate.
                checkpoint.colliderProxy.onTriggerEnter += OnCheckpointTriggerEnter;
                checkpoint.gameObject.SetActive(true);


                //
                // Add space for it in the state list and update it.
                isCheckpointActive.Add(false);
                isCheckpointActivePrevious.Add(false);
                isCheckpointCleared.Add(false);
                // Applies the all-false state at once, so the inactive group shows until something
                // activates the gate.
                UpdateCheckpoint(i);


                //
                // Lookup
                colliderIDToCheckpointLookup[checkpoint.colliderProxy.GetComponent<Collider>().GetInstanceID()] = checkpoint;
            }
        }



        //
        // State sync

        /// <summary>
        /// Resets things to a initial state.
        /// </summary>
        private void Reset()
        {
            // Skipped when no set is loaded, because the flag lists are then empty. Otherwise only
            // checkpoint 0 ends up active and every cleared mark is removed.
            if (checkpoints.Length != 0)
            {
                isCheckpointActive[0] = true;
                isCheckpointCleared[0] = false;
                UpdateCheckpoint(0);

                for (int i = 1; i < isCheckpointActive.Count; i++)
                {
                    isCheckpointActive[i] = false;
                    isCheckpointCleared[i] = false;
                    UpdateCheckpoint(i);
                }
            }

            checkpointSpawnTimes.Clear();
            checkpointKillTimes.Clear();
        }

        /// <summary>
        /// Marks a checkpoint active and visible. In ring modes with a positive
        /// ringLifetimeMilliseconds it also schedules a despawn at spawnTime plus that lifetime:
        /// spawned at 10000 with a lifetime of 8000, the ring dies at 18000. A zero or negative
        /// lifetime keeps rings up until grabbed.
        /// </summary>
        private void ActivateCheckpointHost(int index, int spawnTime)
        {
            //
            // Update checkpoint state.
            isCheckpointActive[index] = true;
            isCheckpointCleared[index] = false;
            UpdateCheckpoint(index);



            //
            // Register to deactivate it.
            if (boatFeatureData.raceInfo.gameMode == GameMode.OneRing ||
                boatFeatureData.raceInfo.gameMode == GameMode.ManyRings)
            {
                if (settings.ringLifetimeMilliseconds > 0)
                {
                    checkpointKillTimes.Add(new CheckpointEventTimes {
                        ringIndex = index,
                        timestamp = spawnTime + settings.ringLifetimeMilliseconds
                    });
                }
            }
        }

        /// <summary>
        /// Turns a checkpoint off. cleared marks a pass or grab rather than a timeout, and
        /// vehicleIndex is only sent over the network, with -1 passed for timeouts.
        /// </summary>
        private void DeactivateCheckpoint(int checkpointIndex, bool cleared, int vehicleIndex)
        {
            //
            // Update checkpoint
            isCheckpointActive[checkpointIndex] = false;
            isCheckpointCleared[checkpointIndex] = cleared;
            UpdateCheckpoint(checkpointIndex);



            //
            // Send ring grabbed event and update it only me.
            if (cleared)
            {
                if (boatFeatureData.raceInfo.gameMode == GameMode.OneRing || boatFeatureData.raceInfo.gameMode == GameMode.ManyRings)
                {
                    // RpcTarget.Others skips this client, which has already updated itself. The
                    // other clients reach OnTakeRingRPC through the method of this name on
                    // RCBoatFeatureData.
                    boatFeatureData.photonView.RPC("BowserOnTakeRingRPC", RpcTarget.Others, checkpointIndex, vehicleIndex);

                    // Deactivates it again for self.
                    isCheckpointActive[checkpointIndex] = false;
                    UpdateCheckpoint(checkpointIndex);
                }
            }



            //
            // Handle many: Register to spawn a new ring.
            // Only if we are host.
            if (boatFeatureData.photonView.IsMine)
            {
                // On the host, every ring-mode deactivation, by grab or by timeout, replaces the
                // ring: its pending kill time goes, and a random ring is scheduled
                // timeBetweenRingSpawnMilliseconds later. A grab on another client reaches the
                // host through OnTakeRingRPC instead.
                if (boatFeatureData.raceInfo.gameMode == GameMode.OneRing || boatFeatureData.raceInfo.gameMode == GameMode.ManyRings)
                {
                    //
                    // Remove time to destroy this ring.
                    for (int i = 0; i < checkpointKillTimes.Count; i++)
                    {
                        // Only the first kill time for this index is removed, since break leaves
                        // the loop at once.
                        CheckpointEventTimes despawnEvent = checkpointKillTimes[i];
                        if (despawnEvent.ringIndex == checkpointIndex)
                        {
                            // Fast remove from list.
                            checkpointKillTimes[i] = checkpointKillTimes[checkpointKillTimes.Count - 1];
                            checkpointKillTimes.RemoveAt(checkpointKillTimes.Count - 1);
                            i--;
                            break;
                        }
                    }


                    //
                    // Add time to spawn a new ring.
                    int randomIndex = UnityEngine.Random.Range(0, checkpoints.Length);
                    // The new ring may land on the same index that was just taken.
                    int spawnTime = PhotonNetwork.ServerTimestamp + settings.timeBetweenRingSpawnMilliseconds;
                    OnNewRingHost(randomIndex, spawnTime);
                }
            }
        }

        /// <summary>
        /// Queues a spawn for TickHost. Nothing becomes visible until the timestamp is due.
        /// </summary>
        private void OnNewRingHost(int ringIndex, int spawnTime)
        {
            //
            // Add time to spawn a new ring.
            checkpointSpawnTimes.Add(new CheckpointEventTimes
            {
                ringIndex = ringIndex,
                timestamp = spawnTime
            });
        }


        /// <summary>
        /// Invoked through RPC when most other players than the player that got the ring is notified.
        /// </summary>
        private void OnTakeRingRPC(int ringIndex, int vehicleIndex)
        {
            // The index arrives from the network, so any value outside the current set is dropped
            // before it can index the flag lists.
            if (ringIndex < 0 || ringIndex >= checkpoints.Length)
            {
                return;
            }

            //
            // Update ring
            isCheckpointActive[ringIndex] = false;
            UpdateCheckpoint(ringIndex);
            // vehicleIndex is passed on as received and is not checked here.
            triggerHandler.OnSomeoneElseGotRing(vehicleIndex, checkpoints[ringIndex].transform.position);



            //
            // Handle many: Register to spawn a new ring.
            // Only if we are host.
            if (!boatFeatureData.photonView.IsMine)
            {
                return;
            }



            //
            // Remove time to destroy this ring.
            for (int i = 0; i < checkpointKillTimes.Count; i++)
            {
                // Drops the taken ring's pending kill time, so TickHost will not despawn a ring
                // that is already gone.
                CheckpointEventTimes despawnEvent = checkpointKillTimes[i];
                if (despawnEvent.ringIndex == ringIndex)
                {
                    // Fast remove from list.
                    checkpointKillTimes[i] = checkpointKillTimes[checkpointKillTimes.Count - 1];
                    checkpointKillTimes.RemoveAt(checkpointKillTimes.Count - 1);
                    i--;
                    break;
                }
            }


            //
            // Add time to spawn a new ring.
            int randomIndex = UnityEngine.Random.Range(0, checkpoints.Length);
            int spawnTime = PhotonNetwork.ServerTimestamp + settings.timeBetweenRingSpawnMilliseconds;
            OnNewRingHost(randomIndex, spawnTime);
        }



        /// <summary>
        /// Photon serialization: the owner writes and the others read. The read order must match
        /// the write order: gameMode first, then, in ring modes, the count and one bool per
        /// checkpoint.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(boatFeatureData.raceInfo.gameMode);
                if (boatFeatureData.raceInfo.gameMode == GameMode.OneRing || boatFeatureData.raceInfo.gameMode == GameMode.ManyRings)
                {
                    stream.SendNext(isCheckpointActive.Count);
                    for (int i = 0; i < isCheckpointActive.Count; i++)
                    {
                        stream.SendNext(isCheckpointActive[i]);
                    }
                }
            }
            else
            {
                // The game mode is taken from the owner, and the check below uses the value just
                // read, so both sides agree on whether the flag block follows.
                boatFeatureData.raceInfo.gameMode = (GameMode)stream.ReceiveNext();

                if (boatFeatureData.raceInfo.gameMode == GameMode.OneRing || boatFeatureData.raceInfo.gameMode == GameMode.ManyRings)
                {
                    // Only the host schedules spawns, so a reader drops any it holds.
                    checkpointSpawnTimes.Clear();
                    int count = (int)stream.ReceiveNext();
                    for (int i = 0; i < count; i++)
                    {
                        // Grows the list to fit the sender but never shrinks it. Only the active
                        // flags are received, and UpdateAllCheckpoints applies them on the next
                        // TickClient, which also plays the ring sounds.
                        if (i >= isCheckpointActive.Count)
                        {
                            isCheckpointActive.Add(false);
                        }
                        isCheckpointActive[i] = (bool)stream.ReceiveNext();
                    }
                }
            }
        }



        private void OnRaceStarted()
        {
            bool localPlayerParticipatingInRace = boatFeatureData.raceInfo.myBoatIndex >= 0;

            // GameMode.None has no case here, so no set is loaded.
            switch (boatFeatureData.raceInfo.gameMode)
            {
                case GameMode.Race:

                    SetupCheckpoints(boatFeatureData.checkpointsNormalMode);
                    if (boatFeatureData.photonView.IsMine)
                    {
                        // Only the host also drops schedules. SetupCheckpoints has already set
                        // every flag false on all clients.
                        Reset();
                    }

                    //
                    // Enable first one if self
                    if (localPlayerParticipatingInRace)
                    {
                        isCheckpointActive[0] = true;
                        UpdateCheckpoint(0);
                    }
                    else
                    {
                        SetNormalRaceCheckpointsIntoViewerMode();
                    }

                    // none colliders are enabled in 3d, and never disabled outside of this mode.


                    AnimateInNormalRaceCheckpoints();

                    break;
                case GameMode.OneRing: // Fallthrough
                case GameMode.ManyRings:
                    // Ring modes use the point set and always begin with ring 0 up. Further rings
                    // come from StartRaceHost and TickHost.
                    SetupCheckpoints(boatFeatureData.checkpointsPointMode);

                    // Enable first one
                    isCheckpointActive[0] = true;
                    UpdateCheckpoint(0);

                    // This will allways allow the creation of new checkpoints, which is for now sufficient.
                    break;
            }
        }

        private void OnRaceFinished()
        {
            // Runs when the state leaves Countdown and Running. Only Race gates are animated out,
            // and rings in the other modes keep their state.
            if (boatFeatureData.raceInfo.gameMode == GameMode.Race)
            {
                AnimateOutNormalCheckpoints();
            }
            else
            {
                // Other game modes stay the same, for sound.
            }
        }

        /// <summary>
        /// Enables every normal gate's collider proxy, then starts the TickClient state machine at
        /// the last gate.
        /// </summary>
        private void AnimateInNormalRaceCheckpoints()
        {
            for (int i = 0; i < boatFeatureData.checkpointsNormalMode.Length; i++)
            {
                boatFeatureData.checkpointsNormalMode[i].colliderProxy.SetEnabled(true);
            }

            checkpointAnimationState = CheckpointAnimationState.Animate;
            currentCheckpointAnimating = boatFeatureData.checkpointsNormalMode.Length - 1;
        }

        /// <summary>
        /// Clears the Show flag on each gate's animator and calls SetEnabled(false) on its collider
        /// proxy.
        /// </summary>
        private void AnimateOutNormalCheckpoints()
        {
            for (int i = 0; i < boatFeatureData.checkpointsNormalMode.Length; i++)
            {
                CheckpointData checkpoint = boatFeatureData.checkpointsNormalMode[i];

                checkpoint.animator.SetBool(showAnimHash, false);
                checkpoint.colliderProxy.SetEnabled(false);
            }
        }



        /// <summary>
        /// For debugging purposes.
        /// </summary>
        [Conditional("LOG_ENABLED")]
        private void Log(string message)
        {
            // Because of Conditional, calls to this method and the evaluation of their arguments
            // are left out of builds without LOG_ENABLED.
            BowserLog.Log(message, this);
        }



        //
        // Structs

        private struct CheckpointEventTimes
        {
            /// <summary>
            /// Index into the current checkpoints array, and the server timestamp in milliseconds
            /// at which the event is due.
            /// </summary>
            public int ringIndex;
            public int timestamp;
        }

    }

}
