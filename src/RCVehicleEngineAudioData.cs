/*
 * Holds per-vehicle engine audio data: inspector tuning values and pitch curves, the engine power
 * values that RCVehicleEngineAudioHandler writes from input or receives over the network, and
 * runtime links that the handler fills in when it is constructed.
 */
using System;
using Bowser.Core;
using InspectorToolkit;
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class RCVehicleEngineAudioData : MonoBehaviour
    {
        public enum EngineSound
        {
            None,
            Forward,
            Reverse,
            OnlyTurn,
        }

        [Header("References")]
        public Transform vehicleTransform;

        public PhotonObservableProxy photonObservableProxy;
        public NetworkOwnedObject networkOwnedObject;
        public RCVehiclePhysicsData physicsData;

        [Header("Settings")]
        public float forwardBuildupSpeed = 1f;

        public float forwardPitchFactor = 1f;

        public float reverseBuildupSpeed = 1f;

        public float reversePitchFactor = 0.5f;

        public float onlyTurnBuildupSpeed = 1f;

        public float onlyTurnPitchFactor = 0.5f;

        public float buildDecaySpeed = 1f;

        /// <summary>
        /// Range limits these to 0 to 1 in the inspector only.
        /// </summary>
        [Range(0.0f, 1f)]
        public float minForwardBuildup = 0.01f;

        [Range(0.0f, 1f)]
        public float minReverseBuildup = 0.01f;

        public string audioIdentifier = string.Empty;

        [Header("Pitch Curves")]
        public AnimationCurve pitchCurve;

        public AnimationCurve reversePitchCurve;
        public AnimationCurve onlyTurnPitchCurve;

        /// <summary>
        /// Shown read-only in the inspector. The handler sets these from input on the peer holding
        /// the controller, and from the Photon stream on other peers.
        /// </summary>
        [ReadOnly]
        public float enginePowerForward;

        [ReadOnly]
        public float enginePowerReverse;

        [ReadOnly]
        public float enginePowerX;

        /// <summary>
        /// These four are assigned by the handler's constructor, not by the scene. index selects
        /// this vehicle's slot in the handler's per-vehicle lists.
        /// </summary>
        [System.NonSerialized]
        public RCVehicleInputState input;

        [System.NonSerialized]
        public GrabbableData grabbable;

        [System.NonSerialized]
        public RCVehicleRigidbodySyncView rigidbodySyncView;

        [System.NonSerialized]
        public int index;
    }
}
