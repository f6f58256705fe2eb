/*
 * RotateAroundAxis turns a vector by angle degrees about axis. HermiteLerp eases t with 3t² − 2t³
 * before lerping.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{

    public static class Vector3Extensions
    {

        public static Vector3 RotateAroundAxis(this Vector3 vector, Vector3 axis, float angle)
        {
            return Quaternion.AngleAxis(angle, axis) * vector;
        }

        public static Vector3 HermiteLerp(this Vector3 a, Vector3 b, float t)
        {
            return Vector3.Lerp(a, b, t * t * (3f - 2f * t));
        }

    }

}
