using System;
using UnityEngine;

namespace Bowser.Repulsion
{
    /// <summary>
    /// A boat's repulsion trigger, which reports when another boat's repulsion trigger touches it.
    /// </summary>
    public class RepulsionColliderData : MonoBehaviour
    {
        public Collider collider;
        public Rigidbody rigidbody;

        /// <summary>
        /// Raised with the other boat's repulsion collider.
        /// </summary>
        public event Action<RepulsionColliderData> onCollision;

        private void OnTriggerEnter(Collider other)
        {
            var otherData = other.GetComponent<RepulsionColliderData>();
            if (otherData != null)
            {
                onCollision?.Invoke(otherData);
            }
        }
    }
}
