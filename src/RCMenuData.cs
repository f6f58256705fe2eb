/*
 * Scene references for the race menu: the root, the host and guest mode-picking views, the
 * countdown, win and in-game views with their rows, and the localization string ids.
 * RCMenuController reads these fields in Start and Tick and toggles the views by race state.
 */
using Bowser.Interactables.States.UnityUI;
using Fidelity.Localization;
using TMPro;
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class RCMenuData : MonoBehaviour
    {
        public GameObject menuRoot;

        [Header("Host view")]
        public GameObject hostView;
        /// <summary>
        /// Click listeners are added in RCMenuController.Start and removed in End.
        /// </summary>
        public UIButton raceNoramlModeButton;
        public UIButton raceOneRingModeButton;
        public UIButton raceManyRingsModeButton;

        [Header("Guest view")]
        public GameObject guestView;
        /// <summary>
        /// Template argument 0 receives the controlling player's name when the state becomes
        /// PickGameMode.
        /// </summary>
        public LocalizedText hostname;

        [Header("Countdown view")]
        public GameObject countdownView;
        public TextMeshProUGUI countdownText;

        [Header("Win view")]
        public GameObject winView;
        public TextMeshProUGUI winText;
        public UIButton winNextButton;

        public GameObject inGameView;
        public GameObject timeLeftRow;
        public TextMeshProUGUI timeLeftText;
        public GameObject lapsRow;
        public TextMeshProUGUI lapsText;
        public GameObject pointsRow;
        public TextMeshProUGUI pointsText;
        public GameObject positionRow;
        public TextMeshProUGUI positionText;

        [Header("In game view")]
        public string lapsStringId = "Bowser/RCBoat/Lap";
        public string positionStringId = "Bowser/RCBoat/Position";
        public string winTextStringId = "Bowser/RCBoat/RaceFinishedWinner";
        /// <summary>
        /// Indexed by winnerBoatIndex to name the winning boat's color.
        /// </summary>
        public string[] playerColorStringIds = new string[4];
    }
}
