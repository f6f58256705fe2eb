using System;
using UnityEngine;

namespace Bowser
{
    [Serializable]
    public struct FloatRange
    {
        public float min;
        public float max;

        public FloatRange(float min, float max)
        {
            this.min = min;
            this.max = max;
        }

        public float Lerp(float t)
        {
            return Mathf.Lerp(min, max, t);
        }

        /// <summary>
        /// Where the size of the value lies from min to max, as 0 to 1, carrying the sign of the value.
        /// </summary>
        public float InverseLerpSigned(float value)
        {
            return Mathf.Sign(value) * Mathf.InverseLerp(min, max, Mathf.Abs(value));
        }
    }
}
