using System.Collections.Generic;
using System.Linq;

namespace Bowser
{
    /// <summary>
    /// The mean of the last values added, up to the given count.
    /// </summary>
    public class SmoothNumber
    {
        private readonly Queue<float> values = new Queue<float>();
        private readonly int count;

        public SmoothNumber(int count)
        {
            this.count = count;
        }

        public void AddValue(float value)
        {
            values.Enqueue(value);
            if (values.Count > count)
            {
                values.Dequeue();
            }
        }

        public float GetSmoothValue()
        {
            return values.Count == 0 ? 0f : values.Average();
        }
    }
}
