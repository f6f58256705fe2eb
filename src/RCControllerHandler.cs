/*
 * Turns the local player's hold on one of the handheld RC controllers into drive input for its
 * boat. The constructor registers each controller's grabbable and hooks grab, release and respawn
 * callbacks. Grabbing disables local grabbing of the other controllers, locks the player's own
 * movement and turning, requests ownership of the boat's view and notifies the grab listener;
 * releasing undoes this and clears the boat's input. Each Tick handles the first locally held
 * controller: it reads both thumbsticks and index triggers and writes steer, forward and reverse
 * into that boat's input state according to the controller's input style.
 */
using Bowser.Core;
using UnityEngine;
using Bowser.RCVehicle;

namespace Bowser.RCVehicle
{
    public class RCControllerHandler : ILogicLifecycle<RCControllerHandler>
    {
        // - FIELDS - //////////////////////////////////////////////////////////////////////////////////

        // - Instances:

        readonly IRCControllerGrabListener grabListener;

        /// <summary>
        /// A list copy of the constructor array. Its order decides which held controller Tick
        /// handles first.
        /// </summary>
        readonly System.Collections.Generic.List<RCControllerData> controllers;

        IMovementManager movementManager;
        IRCControllerAudioTrigger controllerTriggers;

        // - METHODS - //////////////////////////////////////////////////////////////////////////////////

        public RCControllerHandler(RCControllerData[] controllers, IMovementManager movementManager, IRegisterGrabbable registerGrabbable, IRCControllerAudioTrigger controllerTriggers, IRCControllerGrabListener grabListener)
        {
            this.grabListener = grabListener;

            this.controllers = new System.Collections.Generic.List<RCControllerData>(controllers);
            this.movementManager = movementManager;
            this.controllerTriggers = controllerTriggers;

            foreach (RCControllerData controller in controllers)
            {
                registerGrabbable.RegisterGrabbableInstance(controller.grabbableData);
                // Each lambda captures the foreach variable. Since C# 5 that variable is fresh per
                // iteration, so each handler acts on its own controller.
                controller.grabbableData.OnGrabBegin += (LocalPlayer player, RGXR_Device _) => OnControllerGrabbed(controller);
                controller.grabbableData.OnGrabEnd += (Vector3 _) => OnControllerReleased(controller);
                controller.grabbableData.respawnGrabbable.onResetCallback = () => OnControllerReset(controller);
            }
        }

        /// <summary>
        /// Gives the audio trigger the controller's position at the moment it is respawned.
        /// </summary>
        void OnControllerReset(RCControllerData controller)
        {
            controllerTriggers.OnRCControllerRespawned(controller.transform.position);
        }

        public RCControllerHandler Start()
        {
            return this;
        }

        public void Tick()
        {
            for (int i = 0; i < controllers.Count; i++)
            {
                RCControllerData controller = controllers[i];
                // Only the first locally grabbed controller is processed, because of the return
                // below. Grabbing one disables local grabbing of the rest.
                if (controller.grabbableData.IsLocallyGrabbed)
                {
                    if (RequiresTwoHands(controller.inputStyle) && !controller.grabbableData.IsLocalGrabbedWithTwoHands)
                    {
                        // A two-hand style held in one hand zeroes the boat's input, so it does
                        // not keep driving on last frame's values.
                        controller.vehicle.physics.inputState.Reset();
                    }
                    else
                    {
                        Vector2 leftThumbStick = BowserXR.GetDeviceVector2(RGXR_Device.Left, RGXR_Vector2.Thumbstick);
                        Vector2 rightThumbStick = BowserXR.GetDeviceVector2(RGXR_Device.Right, RGXR_Vector2.Thumbstick);

                        float leftIndexTrigger = BowserXR.GetDeviceFloat(RGXR_Device.Left, RGXR_Float.IndexTrigger);
                        float rightIndexTrigger = BowserXR.GetDeviceFloat(RGXR_Device.Right, RGXR_Float.IndexTrigger);

                        ProcessControllerInputs(controller, leftThumbStick, rightThumbStick, leftIndexTrigger, rightIndexTrigger);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// TwoHandRelative is the only style that needs both hands. Every other style can be driven
        /// one-handed.
        /// </summary>
        bool RequiresTwoHands(RCControllerData.InputStyle inputStyle)
        {
            switch (inputStyle)
            {
                case RCControllerData.InputStyle.TwoHandRelative:
                    return true;

                default:
                    return false;
            }
        }

        void ProcessControllerInputs(RCControllerData controller, Vector2 leftStick, Vector2 rightStick, float leftTrigger, float rightTrigger)
        {
            RCVehicleInputState inputState = controller.vehicle.physics.inputState;

            switch (controller.inputStyle)
            {
                case RCControllerData.InputStyle.TwoHandRelative:
                    inputState.steer = leftStick.x;
                    // Forward is the larger of right stick up and right trigger. Reverse is the
                    // larger of right stick down and left trigger. For example, right stick y of
                    // -0.6 with left trigger 0.2 gives forward 0 (when the right trigger is 0) and
                    // reverse 0.6.
                    inputState.forward = Mathf.Max(rightStick.y, rightTrigger);
                    inputState.reverse = Mathf.Max(-rightStick.y, leftTrigger);
                    break;

                case RCControllerData.InputStyle.OneHandRelative:
                {
                    // The hand is taken from the device that grabbed the controller, so the same
                    // hand's stick and trigger are used.
                    Handedness handedness = HandednessUtil.FromDevice(controller.grabbableData.localInputDevice);
                    if (handedness == Handedness.Left)
                    {
                        inputState.steer = leftStick.x;
                        inputState.forward = leftTrigger;
                        // Pulling the stick back counts as reverse only while the trigger is below
                        // 0.1, so pressing the gas overrides it.
                        inputState.reverse = inputState.forward < 0.1f ? -leftStick.y : 0.0f;
                    }
                    else
                    {
                        inputState.steer = rightStick.x;
                        inputState.forward = rightTrigger;
                        inputState.reverse = inputState.forward < 0.1f ? -rightStick.y : 0.0f;
                    }
                    break;
                }

                case RCControllerData.InputStyle.Absolute:
                {
                    // The stick is read relative to the direction from the player's headset to the
                    // boat on the horizontal plane.
                    Transform headset = controller.grabbableData.locallyGrabbedBy.PlayerData.headset;
                    Transform boatTransform = controller.vehicle.physics.myRigidbody.transform;

                    Vector2 awayFromUser;
                    // If any of the three flattened directions is near zero length, for example
                    // with the headset straight above the boat, input is skipped this frame and
                    // inputState keeps its previous values.
                    if (!TryFlattenAndNormalize(boatTransform.position - headset.position, out awayFromUser))
                    {
                        return;
                    }

                    Vector2 forward;
                    if (!TryFlattenAndNormalize(boatTransform.forward, out forward))
                    {
                        return;
                    }
                    Vector2 right;
                    if (!TryFlattenAndNormalize(boatTransform.right, out right))
                    {
                        return;
                    }

                    Handedness handedness = HandednessUtil.FromDevice(controller.grabbableData.localInputDevice);
                    Vector2 stick = (handedness == Handedness.Left) ? leftStick : rightStick;

                    float angle = awayFromUser.GetDegrees();
                    // The -90 offset lines up the stick's up axis with awayFromUser, so pushing
                    // the stick forward means "away from me" whatever way the boat faces.
                    Vector2 stickControllerSpace = stick.Rotate(angle - 90.0f);
                    // RCBoat forward with stick?
                    float forwardDot = Vector2.Dot(stickControllerSpace, forward);
                    // RCBoat turn with stick?
                    float steerDot = Vector2.Dot(stickControllerSpace, right);

                    // The rotated stick is projected onto the boat's flat forward and right axes,
                    // then shaped by SignedPow. With power 2, a dot of 0.5 becomes 0.25 and -0.5
                    // becomes -0.25. Forward keeps only the positive part of forwardDot; reverse
                    // keeps the negative part as a positive magnitude.
                    inputState.steer = SignedPow(steerDot, controller.absoluteInputPower);
                    inputState.forward = SignedPow(Mathf.Max(0.0f, forwardDot), controller.absoluteInputPower);
                    inputState.reverse = SignedPow(Mathf.Max(0.0f, -forwardDot), controller.absoluteInputPower);
                    break;
                }
            }
        }

        void OnControllerGrabbed(RCControllerData heldController)
        {
            foreach (RCControllerData other in controllers)
            {
                if (other != heldController)
                {
                    // Stops this player grabbing a second controller while holding one. Release
                    // re-enables all of them.
                    other.grabbableData.localGrabbingEnabled = false;
                }
            }

            // Locks the player's locomotion and turning so the thumbsticks only drive the boat
            // while the controller is held.
            movementManager.ForceMoveAndTurnDisabled(true, true);
            // Ownership of the boat's view is requested before the grab listener is told about the
            // grab.
            heldController.vehicle.view.RequestOwnership();
            grabListener.OnLocalPlayerGrabController(heldController);
        }

        void OnControllerReleased(RCControllerData releasedController)
        {
            foreach (RCControllerData other in controllers)
            {
                other.grabbableData.localGrabbingEnabled = true;
            }

            // Clears the boat's input so it stops instead of holding the last stick values after
            // release.
            releasedController.vehicle.physics.inputState.Reset();
            movementManager.ForceMoveAndTurnDisabled(false, false);

            grabListener.OnLocalPlayerReleaseController(releasedController);
        }

        /// <summary>
        /// Dropping y projects onto the horizontal plane. Below a squared length of 0.001 (about
        /// 0.032 long), it returns false with the unnormalized vector.
        /// </summary>
        bool TryFlattenAndNormalize(Vector3 vector, out Vector2 flatVector)
        {
            flatVector = new Vector2(vector.x, vector.z);
            if (flatVector.sqrMagnitude < 0.001f)
            {
                return false;
            }

            flatVector.Normalize();
            return true;
        }

        /// <summary>
        /// Applies the power to the magnitude and keeps the sign. For example, -0.5 with power 2
        /// gives -0.25, and power 1 leaves the input unchanged.
        /// </summary>
        float SignedPow(float input, float power)
        {
            return Mathf.Pow(Mathf.Abs(input), power) * Mathf.Sign(input);
        }

        /// <summary>
        /// Adds debug buttons that switch every controller to one input style at runtime.
        /// </summary>
        public void AddDebugging(DebugMenu debugMenu)
        {
            string category = GetType().Name;
            debugMenu.AddButton("RC boats", "Set RCControls TwoHandRelative", () => SetAllControllersInputStyle(RCControllerData.InputStyle.TwoHandRelative), category);
            debugMenu.AddButton("RC boats", "Set RCControls OneHandRelative", () => SetAllControllersInputStyle(RCControllerData.InputStyle.OneHandRelative), category);
            debugMenu.AddButton("RC boats", "Set RCControls Absolute", () => SetAllControllersInputStyle(RCControllerData.InputStyle.Absolute), category);
        }

        void SetAllControllersInputStyle(RCControllerData.InputStyle inputStyle)
        {
            foreach (RCControllerData controller in controllers)
            {
                controller.inputStyle = inputStyle;
            }
        }

        public void End()
        {
            foreach(RCControllerData controller in controllers)
            {
                controller.grabbableData.respawnGrabbable.onResetCallback = null;
            }
        }
    }
}
