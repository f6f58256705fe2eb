using Bowser.Core;
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    /// <summary>
    /// Links one grabbable remote to the boat it drives and sets how its stick and trigger input is
    /// mapped.
    /// </summary>
    public class RCControllerData : MonoBehaviour
    {
        public GrabbableData grabbableData;
        public RCVehicleData vehicle;
        public InputStyle inputStyle;

        // Used in InputStyle.Absolute.
        public float absoluteInputPower = 1.0f;

        public enum InputStyle
        {
            // When using both controllers a boat is steered by controlling forward/reverse with one
            // stick and turning left/right with the other
            TwoHandRelative,
            // Steering and reverse is controlled by one stick, the gas by the trigger of the same hand.
            OneHandRelative,
            // Steering and gas/brake is controlled by one stick, the axis of movement is deemed
            // relative to the direction from the players headset to the boat.
            Absolute
        }
    }
}
