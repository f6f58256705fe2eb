/*
 * Ranks the RC boats during a race and shows each boat's place as a text label above it, with a
 * grow and shrink animation. Tick compares the shared race state with last frame's: entering
 * Running resets the per-boat lap and gate snapshots and grows the labels, leaving Running shrinks
 * them, and Finished turns on the winner's particles. While running, a change in any boat's lap or
 * next gate, or in the local boat index, re-sorts the positions list and rewrites every label.
 * Each rewrite also raises an event carrying the local boat's label text. The constructor fills
 * vehicles and positions in controller order, so both start with index i meaning the same boat.
 */
using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class RCBoatPositionHandler : ILogicLifecycle<RCBoatPositionHandler>
    {
        RCGameModeSettings settings;
        RCRaceInfo raceInfo;
        /// <summary>
        /// Boats in controller order. A boat's index here is the value stored in positions and
        /// compared with raceInfo.myBoatIndex.
        /// </summary>
        public System.Collections.Generic.List<RCVehicleData> vehicles;
        /// <summary>
        /// Race order as indices into vehicles, with positions[0] the leader. It starts as 0, 1, 2,
        /// ... and is re-sorted in place, so each sort begins from the previous order.
        /// </summary>
        public System.Collections.Generic.List<int> positions;
        Locale locale;
        RaceState previousRaceState;
        /// <summary>
        /// Snapshots of each boat's lap and next gate at the last sort, used to detect progress
        /// without sorting every frame.
        /// </summary>
        int[] lapsPrevious;
        int[] gatePrevious;

        /// <summary>
        /// Time.time when the current grow or shrink animation began. Each scale mode measures its
        /// elapsed time from here.
        /// </summary>
        float scalingStartingTime;
        PositionTextScalingMode scalingMode;

        /// <summary>
        /// Local boat index at the last sort. Start sets it to -1, and any change of the local boat
        /// index forces a re-sort and label refresh.
        /// </summary>
        int myBoatIndexPrevious;

        /// <summary>
        /// Raised by ShowPositions with the localized place text of the boat whose index equals
        /// raceInfo.myBoatIndex.
        /// </summary>
        public event System.Action<string> onLocalPlayerPositionChanged;

        public RCBoatPositionHandler(RCGameModeSettings settings, RCRaceInfo raceInfo, RCControllerData[] rcControllers)
        {
            this.settings = settings;
            this.raceInfo = raceInfo;

            locale = Fidelity.Singleton.Singleton<Locale>.Instance;

            vehicles = new System.Collections.Generic.List<RCVehicleData>();
            positions = new System.Collections.Generic.List<int>();
            foreach (RCControllerData controller in rcControllers)
            {
                RCVehicleData vehicle = controller.vehicle;
                vehicles.Add(vehicle);
                // Before Add, positions.Count equals this boat's index, so the initial order is 0,
                // 1, 2, ...
                positions.Add(positions.Count);
                // Labels and win particles start hidden. Labels appear only when a race enters
                // Running.
                vehicle.positionTextParent.SetActive(false);
                vehicle.winParticles.SetActive(false);
            }
        }

        public RCBoatPositionHandler Start()
        {
            myBoatIndexPrevious = -1;
            return this;
        }

        public void End()
        {

        }

        public void Tick()
        {
            RaceState raceState = raceInfo.raceState;
            // This block runs only on the frame the state changes, because previousRaceState is
            // updated at the end of Tick.
            if (raceState != previousRaceState)
            {
                switch (raceState)
                {
                    case RaceState.Countdown:
                        foreach (RCVehicleData vehicle in vehicles)
                        {
                            vehicle.winParticles.SetActive(false);
                        }
                        break;

                    case RaceState.Running:
                        // Laps start at -1 rather than 0, so a boat on lap 0 still counts as
                        // changed on the first running Tick and triggers a sort.
                        lapsPrevious = new int[] { -1, -1, -1, -1 };
                        gatePrevious = new int[4];
                        StartScalingUpPositionTexts();
                        foreach (RCVehicleData vehicle in vehicles)
                        {
                            vehicle.winParticles.SetActive(false);
                        }
                        break;

                    case RaceState.Finished:
                        foreach (RCVehicleData vehicle in vehicles)
                        {
                            if (raceInfo.winnerBoatIndex == vehicle.index)
                            {
                                vehicle.winParticles.SetActive(true);
                            }
                        }
                        break;
                }

                // Runs after the switch. Any move out of Running shrinks the labels, whatever the
                // new state is.
                if (previousRaceState == RaceState.Running)
                {
                    StartScalingDownPositionTexts();
                }
            }

            if (raceState == RaceState.Running)
            {
                // Stops at the first boat whose lap or gate differs from its snapshot. The full
                // snapshot refresh happens below.
                bool anyUpdate = false;
                for (int i = 0; i < vehicles.Count; i++)
                {
                    if (lapsPrevious[i] != vehicles[i].lap || gatePrevious[i] != vehicles[i].nextGate)
                    {
                        anyUpdate = true;
                        break;
                    }
                }
                if (anyUpdate || raceInfo.myBoatIndex != myBoatIndexPrevious)
                {
                    // Every boat is snapshotted before sorting, so later Ticks re-sort only on new
                    // progress.
                    for (int i = 0; i < vehicles.Count; i++)
                    {
                        lapsPrevious[i] = vehicles[i].lap;
                        gatePrevious[i] = vehicles[i].nextGate;
                    }
                    UpdatePlayerRacePositions();
                    ShowPositions();
                    myBoatIndexPrevious = raceInfo.myBoatIndex;
                }
            }

            float scale;
            switch (scalingMode)
            {
                case PositionTextScalingMode.Up:
                    // Elapsed fraction of scaleUpTime is read through the curve. For example, 0.25
                    // s into a 0.5 s scale-up reads the curve at 0.5. Up mode ends only once the
                    // curve output reaches 1.
                    scale = (Time.time - scalingStartingTime) / settings.scaleUpTime;
                    scale = settings.scaleUpCurve.Evaluate(scale);
                    Vector3 scaleVector = Vector3.one * scale;
                    for (int i = 0; i < vehicles.Count; i++)
                    {
                        vehicles[i].positionTextParent.transform.localScale = scaleVector;
                    }
                    if (scale >= 1.0f)
                    {
                        scalingMode = PositionTextScalingMode.None;
                    }
                    break;

                case PositionTextScalingMode.Down:
                    scale = (Time.time - scalingStartingTime) / settings.scaleDownTime;
                    // The curve is read backwards, at 1 minus the elapsed fraction: 1 at the start
                    // and 0 at scaleDownTime, so halfway reads it at 0.5. Once the output is 0 or
                    // below, the mode stops and the labels are hidden.
                    scale = settings.scaleDownCurve.Evaluate(1.0f - scale);
                    scaleVector = Vector3.one * scale;
                    for (int i = 0; i < vehicles.Count; i++)
                    {
                        vehicles[i].positionTextParent.transform.localScale = scaleVector;
                    }
                    if (scale <= 0.0f)
                    {
                        scalingMode = PositionTextScalingMode.None;
                        SetPositionTextEnabled(false);
                    }
                    break;
            }

            // Stored last so the transition block above fires once per state change.
            previousRaceState = raceState;
        }

        void SetPositionTextEnabled(bool enabled)
        {
            foreach (RCVehicleData vehicle in vehicles)
            {
                vehicle.positionTextParent.SetActive(enabled);
            }
        }

        /// <summary>
        /// Bubble sort with the leader first: more laps wins, and on equal laps the higher next
        /// gate wins. Only neighbours swap and equal boats never do, so ties keep their previous order.
        /// </summary>
        public void UpdatePlayerRacePositions()
        {
            // Each outer pass bubbles the best remaining boat up to slot i. Example: boats 0, 1, 2
            // with laps 1, 2, 1 and gates 3, 0, 5. With i=0, boat 2 vs 1 gives no swap, then boat
            // 1 vs 0 swaps, giving 1, 0, 2. With i=1, boat 2 vs 0 ties on lap but gate 5 beats 3,
            // giving 1, 2, 0.
            for (int i = 0; i < positions.Count; i++)
            {
                for (int j = positions.Count - 1; j > i; j--)
                {
                    if (vehicles[positions[j]].lap > vehicles[positions[j - 1]].lap
                        || (vehicles[positions[j]].lap == vehicles[positions[j - 1]].lap && vehicles[positions[j]].nextGate > vehicles[positions[j - 1]].nextGate))
                    {
                        var temp = positions[j];
                        positions[j] = positions[j - 1];
                        positions[j - 1] = temp;
                    }
                }
            }
        }

        private void ShowPositions()
        {
            int myBoatIndex = raceInfo.myBoatIndex;

            for (int i = 0; i < positions.Count; i++)
            {
                // The string id is the prefix plus the zero-based place, so the leader uses the
                // prefix followed by "0".
                string localizedPositionText = locale.GetString($"{settings.positionsStringIdPrefix}{i}");
                vehicles[positions[i]].positionText.text = localizedPositionText;

                // Fires on every ShowPositions call, not only when the local boat's place changed.
                if (positions[i] == myBoatIndex)
                {
                    onLocalPlayerPositionChanged.Invoke(localizedPositionText);
                }
            }
        }

        /// <summary>
        /// None leaves the labels at whatever scale they last reached.
        /// </summary>
        enum PositionTextScalingMode
        {
            None,
            Up,
            Down
        }

        /// <summary>
        /// Labels are set to zero scale before being activated, so they grow from nothing on the
        /// next Tick instead of flashing at full size.
        /// </summary>
        void StartScalingUpPositionTexts()
        {
            scalingStartingTime = Time.time;
            scalingMode = PositionTextScalingMode.Up;

            foreach (RCVehicleData vehicle in vehicles)
            {
                vehicle.positionTextParent.transform.localScale = Vector3.zero;
            }

            SetPositionTextEnabled(true);
        }

        /// <summary>
        /// Labels stay active here. Tick hides them when the shrink curve reaches 0.
        /// </summary>
        void StartScalingDownPositionTexts()
        {
            scalingStartingTime = Time.time;
            scalingMode = PositionTextScalingMode.Down;
        }
    }
}
