/*
 * Drives one vehicle locally. Start builds a physics handler around it with a new RCRaceInfo,
 * creates keyboard input and subscribes the surface components. Update then ticks the keyboard
 * each frame, and FixedUpdate steps the physics. The handler must be built before the keyboard
 * input, because its constructor replaces the vehicle's inputState, and the keyboard reader is
 * given that new object.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class StandaloneRCVehicleTester : MonoBehaviour
    {
        public RCVehiclePhysicsData vehicleData;
        public SurfaceStateComponent[] vehicleSurfaceComponents;

        private RCVehiclePhysicsHandler     vehicleHandler;
        private RCVehicleKeyboardInput      keyboardInput;

        private void Start()
        {
            // The single vehicle is wrapped in an array because the handler steps a collection.
            vehicleHandler = new RCVehiclePhysicsHandler(new[] {vehicleData}, new RCRaceInfo());

            keyboardInput = new RCVehicleKeyboardInput(vehicleData.inputState);

            foreach (var vehicleSurfaceComponent in vehicleSurfaceComponents)
            {
                // Each component reacts only to transitions into or out of its own configured
                // state. These subscriptions stay in place because this class never calls the
                // handler's Stop.
                vehicleData.OnSurfaceStateChanged += vehicleSurfaceComponent.OnSurfaceStateChanged;
            }
        }

        private void Update()
        {
            // Runs once per rendered frame, while FixedUpdate reads inputState once per fixed
            // step.
            keyboardInput.Tick();
        }

        private void FixedUpdate()
        {
            vehicleHandler.FixedTick();
        }


        /// <summary>
        /// Each engine-audio callback here has an empty body.
        /// </summary>
        private class StandaloneEngineFeedback : IVehicleEngineAudioFeedbackTrigger
        {
            public void OnBoatLand(Transform transform, string audioIdentifier, float boatYSpeed)
            {

            }

            public void OnBoatLift(Transform transform, string audioIdentifier, float boatYSpeed)
            {

            }

            public void OnStartAcceleration(Transform transform, string audioIdentifier, float boatSpeed)
            {

            }

            public void OnStopAcceleration(Transform transform, string audioIdentifier, float boatSpeed)
            {

            }

            public void OnReachedMaxSpeed(Transform transform, string audioIdentifier)
            {

            }

            public void OnReachedZeroSpeed(Transform transform, string audioIdentifier)
            {

            }

            public void OnHasStoodStillForXSeconds(Transform transform, string audioIdentifier)
            {

            }

            public void OnStartReverseAcceleration(Transform transform, string audioIdentifier, float boatSpeed)
            {

            }

            public void OnStopReverseAcceleration(Transform transform, string audioIdentifier, float boatSpeed)
            {

            }

            public void OnStartSideAcceleration(Transform transform, string audioIdentifier, float boatSpeed)
            {

            }

            public void OnStopSideAcceleration(Transform transform, string audioIdentifier, float boatSpeed)
            {

            }
        }
    }
}
