/*
 * Declares callbacks for the local player grabbing and releasing a controller.
 */
using UnityEngine;

namespace Bowser.RCVehicle {
    public interface IRCControllerGrabListener {
        void OnLocalPlayerGrabController(RCControllerData controller);
        void OnLocalPlayerReleaseController(RCControllerData controller);
    }
}
