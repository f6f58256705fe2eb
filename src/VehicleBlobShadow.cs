/*
 * On each fixed step, places this object on the first surface in layerMask within maxDistance
 * below the tracked body, copying the body's full rotation. It hides the object when that surface
 * is within hideUnderDistance of the body. With no hit, the object sits maxDistance below the body
 * and stays visible.
 */
using UnityEngine;
using UnityEngine.Serialization;

namespace Bowser.RCVehicle
{
    /// <summary>
    /// Simple runtime blob shadow to be placed under a boat/vehicle.
    /// </summary>
    public class VehicleBlobShadow : MonoBehaviour
    {
        public float maxDistance            = 2f;
        public float hideUnderDistance      = 0.5f;

        [FormerlySerializedAs("rigidbody")]
        public Rigidbody myRigidbody;

        [FormerlySerializedAs("renderer")]
        public Renderer myRenderer;

        public LayerMask layerMask;

        private void Awake()
        {
            // Don't inherit movement/rotation/etc from the thing we're shadowing.
            transform.parent = null;
        }

        private void FixedUpdate()
        {
            var boatPosition            = myRigidbody.position;
            var shadowPosition          = boatPosition;
            shadowPosition             += Vector3.down * maxDistance;

            var shadowRotation          = myRigidbody.rotation;
            // Trigger colliders are ignored.
            if (Physics.Raycast(boatPosition, Vector3.down, out RaycastHit hit, maxDistance, layerMask.value, QueryTriggerInteraction.Ignore))
            {
                shadowPosition          = hit.point;
                // Example with maxDistance 2 and hideUnderDistance 0.5: a hit 0.3 below hides the
                // shadow, and a hit 1.2 below shows it.
                myRenderer.enabled      = Vector3.SqrMagnitude(boatPosition - hit.point) > hideUnderDistance * hideUnderDistance;
            }
            else
            {
                myRenderer.enabled = true;
            }

            transform.SetPositionAndRotation(shadowPosition, shadowRotation);
        }
    }
}
