/*
 * Lists the game modes a session can be in, with None as the enum's default value.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{
    public enum GameMode
    {
        None,
        Race,
        OneRing,
        ManyRings
    }
}
