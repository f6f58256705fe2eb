/*
 * Polls Unity's legacy Input each Tick and writes full-scale values into the input state given to
 * the constructor, so any code holding that same object sees the keys at once.
 */
using UnityEngine;

namespace Bowser.RCVehicle
{
    public class RCVehicleKeyboardInput
    {
        private readonly RCVehicleInputState inputState;

        public RCVehicleKeyboardInput(RCVehicleInputState inputState)
        {
            this.inputState = inputState;
        }

        public void Tick()
        {
            if (Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W))
            {
                inputState.forward = 1f;
            }
            else
            {
                inputState.forward = 0;
            }

            // Reverse is set independently of forward, so holding both keys gives forward 1 and
            // reverse 1.
            if (Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S))
            {
                inputState.reverse = 1f;
            }
            else
            {
                inputState.reverse = 0;
            }

            // Left is tested first, so holding left and right together gives steer -1.
            if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
            {
                inputState.steer = -1f;
            }
            else if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
            {
                inputState.steer = 1f;
            }
            else
            {
                inputState.steer = 0;
            }
        }
    }
}
