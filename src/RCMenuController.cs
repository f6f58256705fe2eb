/*
 * Drives the in-world race menu for the local player. Start wires the mode buttons and the win
 * view's next button, copies row references, builds a vehicle list in controller order and
 * subscribes to the position handler's place event; End removes these. Each Tick shows the menu
 * only while raceInfo.myBoatIndex is not -1. It switches views when the race state or host status
 * changes, and updates the countdown or running stats, writing text only when a value changes.
 * Mode buttons set the game mode in the shared race info and mark it as set through the UI; the
 * next button returns the race to picking a mode.
 */
using Bowser.Interactables.States.UnityUI;
using Fidelity.Localization;
using Fidelity.Singleton;
using InspectorToolkit;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class RCMenuController : ILogicLifecycle<RCMenuController>
    {
        RCMenuData data;
        RCBoatFeatureData featureData;
        IRCBoatTriggerHandler triggerHandler;
        RCBoatPositionHandler positionHandler;
        IRCBoatRaceTracking tracking;
        LocalizedText hostName;
        PlayerManager playerManager;

        GameObject timeLeftRow;
        TextMeshProUGUI timeLeftText;
        GameObject lapsRow;
        TextMeshProUGUI lapsText;
        GameObject pointsRow;
        TextMeshProUGUI pointsText;
        GameObject positionRow;
        TextMeshProUGUI positionText;

        /// <summary>
        /// Built in Start from featureData.rcControllers in order, and indexed by
        /// raceInfo.myBoatIndex.
        /// </summary>
        System.Collections.Generic.List<RCVehicleData> vehicles;
        /// <summary>
        /// Starts false, so the menu root is first switched only when the local player gets a boat.
        /// </summary>
        bool wasPartOfRace;
        RaceState raceStatePrevious;
        bool wasHost;
        /// <summary>
        /// Both start empty, so the first countdown value always counts as a change, beeps and is
        /// written.
        /// </summary>
        string countdownNumber = "";
        string countdownNumberPrevious = "";
        int timeLeftPrevious;
        int pointsPrevious;
        int[] lapsPrevious;

        Locale locale;

        public RCMenuController(RCMenuData data, RCBoatFeatureData featureData, PlayerManager playerManager, IRCBoatTriggerHandler triggerHandler, RCBoatPositionHandler positionHandler, IRCBoatRaceTracking tracking)
        {
            locale = Singleton<Locale>.Instance;
            this.data = data;
            this.featureData = featureData;
            this.playerManager = playerManager;
            this.triggerHandler = triggerHandler;
            this.positionHandler = positionHandler;
            this.tracking = tracking;
        }

        /// <summary>
        /// Wraps the place label from the position handler in the positionStringId format for the
        /// in-game row.
        /// </summary>
        void OnLocalPlayerPositionChanged(string localizedPositionText)
        {
            positionText.text = locale.Format(data.positionStringId, localizedPositionText);
        }

        public RCMenuController Start()
        {
            data.raceNoramlModeButton.onClick.AddListener(OnStartRaceModeNormal);
            data.raceOneRingModeButton.onClick.AddListener(OnStartRaceModeOneRing);
            data.raceManyRingsModeButton.onClick.AddListener(OnStartRaceModeManyRings);
            data.winNextButton.onClick.AddListener(OnFinishedRaceNextPressed);

            hostName = data.hostname;

            timeLeftRow = data.timeLeftRow;
            timeLeftText = data.timeLeftText;
            lapsRow = data.lapsRow;
            lapsText = data.lapsText;
            pointsRow = data.pointsRow;
            pointsText = data.pointsText;
            positionRow = data.positionRow;
            positionText = data.positionText;

            // NotInitialized makes the first Tick inside a race treat the current state as a
            // change and set up the views.
            raceStatePrevious = RaceState.NotInitialized;

            vehicles = new System.Collections.Generic.List<RCVehicleData>();
            foreach (RCControllerData controller in featureData.rcControllers)
            {
                vehicles.Add(controller.vehicle);
            }

            positionHandler.onLocalPlayerPositionChanged += OnLocalPlayerPositionChanged;

            return this;
        }

        public void End()
        {
            data.raceNoramlModeButton.onClick.RemoveListener(OnStartRaceModeNormal);
            data.raceOneRingModeButton.onClick.RemoveListener(OnStartRaceModeOneRing);
            data.raceManyRingsModeButton.onClick.RemoveListener(OnStartRaceModeManyRings);
            data.winNextButton.onClick.RemoveListener(OnFinishedRaceNextPressed);
            positionHandler.onLocalPlayerPositionChanged -= OnLocalPlayerPositionChanged;
        }

        public void Tick()
        {
            bool isPartOfRace = featureData.raceInfo.myBoatIndex != -1;
            if (isPartOfRace != wasPartOfRace)
            {
                data.menuRoot.SetActive(isPartOfRace);
                wasPartOfRace = isPartOfRace;
            }

            if (isPartOfRace)
            {
                RaceState raceState = featureData.raceInfo.raceState;
                bool isHost = featureData.photonView.IsMine;
                // A change of host also re-runs the view setup, because host and guest see
                // different mode-picking views.
                if (raceState != raceStatePrevious || isHost != wasHost)
                {
                    OnRaceStateChanged(raceStatePrevious, raceState);
                    raceStatePrevious = raceState;
                }

                switch (raceState)
                {
                    case RaceState.Countdown:
                        UpdateCountdownUI();
                        break;

                    case RaceState.Running:
                        UpdateRunningUI();
                        break;
                }
                // Updated only while part of a race, so a host change made outside a race is
                // picked up when the player rejoins.
                wasHost = isHost;
            }
        }

        void UpdateCountdownUI()
        {
            // Milliseconds left until the synced server start time. For example, 1500 ms shows the
            // text for 2, 2500 ms shows 3, and 0 or less shows GO.
            int timeLeftMs = featureData.raceInfo.raceStartMillisecondTimestamp - PhotonNetwork.ServerTimestamp;
            if (timeLeftMs <= 0)
            {
                countdownNumber = featureData.settings.countdownTextGo;
            }
            else if (timeLeftMs <= 1000)
            {
                countdownNumber = featureData.settings.countdownText1;
            }
            else if (timeLeftMs <= 2000)
            {
                countdownNumber = featureData.settings.countdownText2;
            }
            else
            {
                countdownNumber = featureData.settings.countdownText3;
            }

            // Beeps once for each new displayed value, including GO.
            if (countdownNumber != countdownNumberPrevious)
            {
                triggerHandler.OnRaceCountdownBeep(data.transform.position);
                countdownNumberPrevious = countdownNumber;
                data.countdownText.text = countdownNumber;
            }
        }

        void UpdateRunningUI()
        {
            int myBoatIndex = featureData.raceInfo.myBoatIndex;
            RCVehicleData myVehicle = vehicles[myBoatIndex];

            switch (featureData.raceInfo.gameMode)
            {
                // Normal mode, showing lap progress.
                case GameMode.Race:
                    // SetupRunningRaceModeUI fills lapsPrevious with -1, so the first running
                    // frame writes the text. The lap is shown one-based: lap 0 of 3 reads as 1 of
                    // 3.
                    if (lapsPrevious[myBoatIndex] != myVehicle.lap)
                    {
                        lapsText.text = locale.Format(data.lapsStringId, myVehicle.lap + 1, featureData.settings.numOfLaps);
                        lapsPrevious[myBoatIndex] = myVehicle.lap;
                    }
                    break;

                // OneRing mode, showing points equals number of touched rings.
                case GameMode.OneRing:
                    if (pointsPrevious != myVehicle.points)
                    {
                        pointsPrevious = myVehicle.points;
                        pointsText.text = myVehicle.points.ToString();
                    }
                    break;

                    // ManyRings mode, showing the points and time left.
                case GameMode.ManyRings:
                    if (pointsPrevious != myVehicle.points)
                    {
                        pointsPrevious = myVehicle.points;
                        pointsText.text = myVehicle.points.ToString();
                    }

                    // Seconds left, rounded up. For example, 1200 ms gives 2, and -300 ms gives 0.
                    int timeLeft = Mathf.CeilToInt((featureData.raceInfo.raceEndMillisecondTimestamp - PhotonNetwork.ServerTimestamp) * 0.001f);
                    if (timeLeftPrevious != timeLeft)
                    {
                        timeLeftPrevious = timeLeft;
                        timeLeftText.text = timeLeft.ToString();
                    }
                    break;

                default:
                    BowserLog.LogError($"Unhandled GameMode {featureData.raceInfo.gameMode}.", null);
                    break;
            }
        }

        void OnRaceStateChanged(RaceState raceStatePrevious, RaceState raceState)
        {
            // Each state except PickGameMode turns on at most one view. PickGameMode shows the
            // host or guest view depending on who owns the photon view.
            bool isHost = featureData.photonView.IsMine;

            data.countdownView.SetActive(raceState == RaceState.Countdown);
            data.hostView.SetActive(isHost && raceState == RaceState.PickGameMode);
            data.guestView.SetActive(!isHost && raceState == RaceState.PickGameMode);
            data.inGameView.SetActive(raceState == RaceState.Running);
            data.winView.SetActive(raceState == RaceState.Finished);

            switch (raceState)
            {
                case RaceState.PickGameMode:
                    // The guest view shows the name of the player controlling the feature's photon
                    // view.
                    string playerName = playerManager.GetPlayer(featureData.photonView.ControllerActorNr).playerName;
                    hostName.SetTemplateArgument(0, playerName);
                    break;

                case RaceState.Running:
                    SetupRunningRaceModeUI();
                    break;

                case RaceState.Finished:
                    int winner = featureData.raceInfo.winnerBoatIndex;
                    // The winner's boat index selects a color string id, and its localized name is
                    // formatted into the win text.
                    data.winText.text = locale.Format(data.winTextStringId, locale.GetString(data.playerColorStringIds[winner]));
                    break;
            }
        }

        /// <summary>
        /// Picks the rows to show for the mode and resets the change trackers, so the first running
        /// frame writes fresh text.
        /// </summary>
        void SetupRunningRaceModeUI()
        {
            switch (featureData.raceInfo.gameMode)
            {
                case GameMode.Race:
                    timeLeftRow.SetActive(false);
                    lapsRow.SetActive(true);
                    pointsRow.SetActive(false);
                    positionRow.SetActive(true);
                    lapsPrevious = new int[] { -1, -1, -1, -1 };
                    break;

                case GameMode.OneRing:
                    timeLeftRow.SetActive(false);
                    lapsRow.SetActive(false);
                    pointsRow.SetActive(true);
                    positionRow.SetActive(true);
                    pointsText.text = "0";
                    pointsPrevious = 0;
                    break;

                case GameMode.ManyRings:
                    timeLeftRow.SetActive(true);
                    lapsRow.SetActive(false);
                    pointsRow.SetActive(true);
                    positionRow.SetActive(true);
                    pointsText.text = "0";
                    pointsPrevious = 0;
                    timeLeftPrevious = 0;
                    break;

                default:
                    BowserLog.LogError($"Unhandled GameMode {featureData.raceInfo.gameMode}.", null);
                    break;
            }
        }

        void OnStartRaceModeNormal()
        {
            featureData.raceInfo.gameMode = GameMode.Race;
            featureData.raceInfo.raceSetThroughUI = true;

            // Of the three mode buttons, only the normal race reports a start to tracking.
            tracking.OnRaceStarted();
        }

        void OnStartRaceModeOneRing()
        {
            featureData.raceInfo.gameMode = GameMode.OneRing;
            featureData.raceInfo.raceSetThroughUI = true;
        }

        void OnStartRaceModeManyRings()
        {
            featureData.raceInfo.gameMode = GameMode.ManyRings;
            featureData.raceInfo.raceSetThroughUI = true;
        }

        void OnFinishedRaceNextPressed()
        {
            // Writes the state straight into the shared race info. The next Tick sees the change
            // and switches views.
            featureData.raceInfo.raceState = RaceState.PickGameMode;
        }
    }
}
