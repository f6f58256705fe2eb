using System;
using UnityEngine;

namespace Bowser
{
    /// <summary>
    /// Passes the engine's trigger entries on its collider to whoever listens.
    /// </summary>
    public class ColliderProxy : MonoBehaviour
    {
        /// <summary>
        /// Raised with this proxy's collider and the collider that entered it.
        /// </summary>
        public event Action<Collider, Collider> onTriggerEnter;

        private void OnTriggerEnter(Collider other)
        {
            onTriggerEnter?.Invoke(GetComponent<Collider>(), other);
        }

        public void SetEnabled(bool enabled)
        {
            GetComponent<Collider>().enabled = enabled;
        }
    }
}
