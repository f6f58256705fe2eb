// Stand-in for the VR device input (BowserXR and the RGXR_* enums): each hand's thumbstick and index
// trigger report what the host last set for them.
using System.Collections.Generic;
using UnityEngine;

namespace Bowser
{
    public enum RGXR_Device
    {
        Left,
        Right
    }

    public enum RGXR_Vector2
    {
        Thumbstick
    }

    public enum RGXR_Float
    {
        IndexTrigger
    }

    public static class BowserXR
    {
        static readonly Dictionary<(RGXR_Device, RGXR_Vector2), Vector2> vectors = new Dictionary<(RGXR_Device, RGXR_Vector2), Vector2>();
        static readonly Dictionary<(RGXR_Device, RGXR_Float), float> floats = new Dictionary<(RGXR_Device, RGXR_Float), float>();

        public static Vector2 GetDeviceVector2(RGXR_Device device, RGXR_Vector2 input) => vectors.TryGetValue((device, input), out var value) ? value : default;

        public static float GetDeviceFloat(RGXR_Device device, RGXR_Float input) => floats.TryGetValue((device, input), out var value) ? value : 0f;

        public static void SetDeviceVector2(RGXR_Device device, RGXR_Vector2 input, Vector2 value) => vectors[(device, input)] = value;

        public static void SetDeviceFloat(RGXR_Device device, RGXR_Float input, float value) => floats[(device, input)] = value;
    }
}
