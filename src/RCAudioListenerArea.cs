/*
 * On each physics step, checks whether the main camera's position lies inside the listening
 * collider's bounds, and calls the trigger handler once on entering and once on leaving. The
 * camera transform is looked up lazily. A step without a camera resets the inside flag, so a newly
 * found camera starts from outside.
 */
using InspectorToolkit;
using UnityEngine;

namespace Bowser.RCVehicle
{

    public sealed class RCAudioListenerArea : MonoBehaviour
    {

        public Collider listeningArea;
        public IRCBoatTriggerHandler triggerHandler;

        [System.NonSerialized, ShowInInspector]
        private bool shouldHearSoundPrevious;
        private Transform mainCamera;

        private void FixedUpdate()
        {
            if (!mainCamera)
            {
                mainCamera = CachedMainCamera.MainCamera?.transform;
                shouldHearSoundPrevious = false;
                return;
            }



            if (triggerHandler != null)
            {
                // bounds is the collider's world-space axis-aligned box, so a rotated or curved
                // area is tested by that box.
                bool shouldHearSound = listeningArea.bounds.Contains(mainCamera.position);
                if (shouldHearSound && !shouldHearSoundPrevious)
                {
                    triggerHandler.OnPlayerEnterListeningArea();
                }
                else if(!shouldHearSound && shouldHearSoundPrevious)
                {
                    triggerHandler.OnPlayerExitListeningArea();
                }

                shouldHearSoundPrevious = shouldHearSound;
            }
        }

    }

}
