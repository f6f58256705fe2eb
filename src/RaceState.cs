using UnityEngine;

namespace Bowser.RCVehicle
{
    /// <summary>
    /// The physics handler blocks input only in Countdown.
    /// </summary>
    public enum RaceState
    {
        NotInitialized,             // Before any gamemode/splinesparent has been set
        PickGameMode,               // in valid reservation but with no gamemode
        Countdown,                  // countdown before anything has started
        Running,                    // Race/invasion is running
        Finished                    // After transitioning out.
    }
}
