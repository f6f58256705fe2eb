/*
 * Holds one boat's scene references and race progress. OnValidate copies the transform's local
 * pose into the start pose fields, which RCRaceHandler restores at countdown. points, nextGate and
 * lap are sent by the owner and overwritten on other peers in OnPhotonSerializeView. Unity's
 * OnCollisionEnter is forwarded to the callback installed by SetCallbacks, and Clear removes it.
 */
using Bowser.Core;
using Bowser.Repulsion;
using InspectorToolkit;
using Photon.Pun;
using TMPro;
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class RCVehicleData : MonoBehaviour, IPunObservable, IDataLifecycle
    {
        public RCVehiclePhysicsData physics;
        public RCVehicleRigidbodySyncView rigidbodySyncView;
        public RepulsionColliderData repulsionCollider;
        public PhotonView view;
        public NetworkOwnedObject networkOwnedObject;
        public SurfaceStateComponent[] surfaceStateEffects;
        public GameObject positionTextParent;
        public TextMeshPro positionText;
        public GameObject winParticles;
        public PhotonObservableProxy observableProxy;
        public Renderer boatRenderer;

        [Header("Auto updated by OnValidate")]
        public Vector3 localStartPosition;

        public Quaternion localStartRotation;

        /// <summary>
        /// Assigned at runtime by the race handler from the boat's position in its controllers
        /// array; NonSerialized keeps it out of saved scene data.
        /// </summary>
        [ShowInInspector] [System.NonSerialized]
        public int index;

        /// <summary>
        /// Zeroed by the owner when a countdown starts.
        /// </summary>
        [System.NonSerialized]
        public int points;

        [System.NonSerialized]
        public int nextGate;

        [System.NonSerialized]
        public int lap;

        private System.Action<RCVehicleData, Collision> onCollisionEnter;

        /// <summary>
        /// Offline mode counts every boat as local, so countdown resets apply to all of them.
        /// </summary>
        public bool IsMine => PhotonNetwork.OfflineMode || view.IsMine;

        public void Clear()
        {
            onCollisionEnter = null;
        }

        private void OnValidate()
        {
            localStartPosition = transform.localPosition;
            localStartRotation = transform.localRotation;
        }

        public void OnCollisionEnter(Collision collision)
        {
            // While no callback is installed, collisions are ignored.
            onCollisionEnter?.Invoke(this, collision);
        }

        public void SetCallbacks(System.Action<RCVehicleData, Collision> onCollisionEnter)
        {
            this.onCollisionEnter = onCollisionEnter;
        }

        /// <summary>
        /// The three ints must be read in the order they are written.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {
            if (stream.IsWriting)
            {
                stream.SendNext(points);
                stream.SendNext(nextGate);
                stream.SendNext(lap);
            }
            else
            {
                points = (int)stream.ReceiveNext();
                nextGate = (int)stream.ReceiveNext();
                lap = (int)stream.ReceiveNext();
            }
        }
    }
}
