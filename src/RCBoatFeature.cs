/*
 * Builds the RC boat handlers over the scene data and the app's services, starts the race and
 * controller handlers, runs them each frame and physics step, and shuts down all four at the end.
 * The handlers share one RCRaceInfo and one list of vehicle physics, so construction order
 * matters: the race handler must exist before the controller handler, which is handed it.
 */
using System.Collections.Generic;
using Bowser.Core;

namespace Bowser.RCVehicle
{
    /// <summary>
    /// The start of the RC boat feature: creates the handlers over the scene's RCBoatFeatureData and
    /// the game app's services and sets them going. Tick runs from the engine's Update and
    /// FixedTick from FixedUpdate.
    /// </summary>
    public sealed class RCBoatFeature : ILogicLifecycle<RCBoatFeature>
    {
        private readonly RCVehiclePhysicsHandler physicsHandler;
        private readonly RCRaceHandler raceHandler;
        private readonly RCControllerHandler controllerHandler;
        private readonly RCVehicleEngineAudioHandler engineAudioHandler;

        public RCBoatFeature(
            RCBoatFeatureData data,
            IMovementManager movementManager,
            IRegisterGrabbable registerGrabbable,
            PlayerManager playerManager,
            IRCBoatTriggerHandler triggerHandler,
            IRCBoatRaceTracking tracking,
            IVehicleEngineAudioFeedbackTrigger engineAudioTrigger,
            IRCControllerAudioTrigger controllerAudioTrigger,
            DebugMenu debugMenu)
        {
            // A new RCRaceInfo per feature replaces any already on the scene data, and the physics
            // handler is given this same object.
            data.raceInfo = new RCRaceInfo();

            // One physics entry per controller, in controller order; the physics and engine audio
            // handlers are handed this same list.
            var vehiclePhysics = new List<RCVehiclePhysicsData>();
            foreach (var controller in data.rcControllers)
            {
                vehiclePhysics.Add(controller.vehicle.physics);
                foreach (var surfaceStateEffect in controller.vehicle.surfaceStateEffects)
                {
                    // Each surface-state effect of a vehicle hears only that vehicle's surface
                    // changes.
                    controller.vehicle.physics.OnSurfaceStateChanged += surfaceStateEffect.OnSurfaceStateChanged;
                }
            }
            // First, because its constructor creates the input states that the other handlers read.
            physicsHandler = new RCVehiclePhysicsHandler(vehiclePhysics, data.raceInfo);

            raceHandler = new RCRaceHandler(data.rcControllers, data, triggerHandler, playerManager, tracking);
            controllerHandler = new RCControllerHandler(data.rcControllers, movementManager, registerGrabbable, controllerAudioTrigger, raceHandler);
            engineAudioHandler = new RCVehicleEngineAudioHandler(data.vehiclesEngineAudio, vehiclePhysics, data.rcControllers, engineAudioTrigger);
            controllerHandler.AddDebugging(debugMenu);
        }

        /// <summary>
        /// Only the race and controller handlers have a start step; returning this lets
        /// construction and Start be chained.
        /// </summary>
        public RCBoatFeature Start()
        {
            raceHandler.Start();
            controllerHandler.Start();
            return this;
        }

        public void Tick()
        {
            controllerHandler.Tick();
            raceHandler.Tick();
            engineAudioHandler.Tick();
        }

        public void FixedTick()
        {
            physicsHandler.FixedTick();
        }

        /// <summary>
        /// The controller and race handlers are ended, while the engine audio and physics handlers
        /// are only stopped.
        /// </summary>
        public void End()
        {
            controllerHandler.End();
            raceHandler.End();
            engineAudioHandler.Stop();
            physicsHandler.Stop();
        }
    }
}
