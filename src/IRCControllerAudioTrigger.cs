/*
 * Declares a callback that receives the world position where an RC controller respawned.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{
    public interface IRCControllerAudioTrigger
    {
        void OnRCControllerRespawned(Vector3 position);
    }
}
