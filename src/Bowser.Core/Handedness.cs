/*
 * Maps a controller device to its hand; every device other than Left gives Right.
 */
namespace Bowser.Core
{
    public enum Handedness
    {
        Left,
        Right
    }

    public static class HandednessUtil
    {
        public static Handedness FromDevice(RGXR_Device device)
        {
            return device == RGXR_Device.Left ? Handedness.Left : Handedness.Right;
        }
    }
}
