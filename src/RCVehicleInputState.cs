/*
 * Serializable holder for the three control values, shared by reference between whatever writes
 * input and whatever reads it. Reset zeroes all three, and ToString prints each with two decimals.
 */
using System;
using UnityEngine;

namespace Bowser.RCVehicle
{
    [Serializable]
    public class RCVehicleInputState
    {
        public float steer;
        public float forward;
        public float reverse;

        public void Reset()
        {
            steer = 0;
            forward = 0;
            reverse = 0;
        }

        public override string ToString()
        {
            return $"[Input steer={steer,0:n2}, fwd={forward,0:n2}, rev={reverse,0:n2}]";
        }
    }
}
