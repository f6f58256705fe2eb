/*
 * Holds one checkpoint's scene references and settings: object groups shown when active, inactive
 * or cleared, an animator, a trigger proxy and a point value. index and isActive are runtime
 * values that are not serialized.
 */
using UnityEngine;
using InspectorToolkit;

namespace Bowser.RCVehicle
{

    public class CheckpointData : MonoBehaviour
    {

        //
        // Using

        public Animator animator;
        public GameObject[] activeObjects, inactiveObjects, clearedObjects;
        public ColliderProxy colliderProxy;



        //
        // Serialized

        public int numOfPoints;

        [Header("Appear effect settings")]
        public float defaultHeight;
        public float hiddenHeightOffset = -1.4f;



        //
        // Non-serialized

        [System.NonSerialized, ShowInInspector(PlayModeVisibility.Always, false)] public int index;
        [System.NonSerialized, ShowInInspector(PlayModeVisibility.Always, false)] public bool isActive;

    }

}
