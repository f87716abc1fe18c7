/*
 * Reads the keyboard and the gamepad for a configured player slot each Update. It keeps the
 * previous snapshot next to the current one so callers can tell when a button has just been
 * pressed. The stick vectors and IsKeyDown read only the current snapshots, while IsNewButtonPress
 * compares current against last and is true only on the frame a press begins.
 */
using CreamXEngine.Core;
using CreamXEngine.Components;
using CreamXEngine;
using CreamXEngine.Engine.Attributes;
using CreamXEngine.Content;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CreamXComponentPack
{
    [CreamXComponent("PlayerControllerComponent")]
    public class PlayerControllerComponent : CreamXComponent
    {
        /// <summary>
        /// The player number starts at 1. Values from 1 to 4 map to PlayerIndex after subtracting
        /// one.
        /// </summary>
        int _playerNumber = 1;

        GamePadState _currentPadState;
        GamePadState _lastPadState;

        KeyboardState _currentKBState;
        KeyboardState _lastKBState;
        

        public PlayerControllerComponent() { }

        public override void OnRegister()
        {
            Enabled = true;
            base.OnRegister();
        }


        [CreamXComponentProperty("PlayerNumber")]
        public int PlayerNumber
        {
            get
            {
                return _playerNumber;
            }
            set 
            {
                // Values outside 1 to 4 are ignored without an error, so the cast in Update always
                // lands on a valid PlayerIndex.
                if (value > 0 && value <= 4)
                    _playerNumber = value;
            }
        }

        public override void Update(float elapsed)
        {
            // The current states are copied to last before new ones are read. Reversing this order
            // would make both snapshots equal, and IsNewButtonPress would never be true.
            _lastKBState = _currentKBState;
            _currentKBState = Keyboard.GetState();
            _lastPadState = _currentPadState;
            // For example, PlayerNumber 2 becomes index 1, which is PlayerIndex.Two.
            _currentPadState = GamePad.GetState((PlayerIndex)(PlayerNumber - 1));
            base.Update(elapsed);
        }



        public GamePadState CurrentGamePadState
        {
            get
            {
                return _currentPadState;
            }
        }

        public GamePadState LastGamePadState
        {
            get
            {
                return _lastPadState;
            }
        }

        public Vector2 LeftStickVector
        {
            get
            {
                return new Vector2(this.CurrentGamePadState.ThumbSticks.Left.X, this.CurrentGamePadState.ThumbSticks.Left.Y);
            }
        }

        public Vector2 RightStickVector
        {
            get
            {
                return new Vector2(this.CurrentGamePadState.ThumbSticks.Right.X, this.CurrentGamePadState.ThumbSticks.Right.Y);
            }
        }

        public bool IsKeyDown(Keys key)
        {
            return _currentKBState.IsKeyDown(key);
        }

        public bool IsNewButtonPress(Buttons button)
        {
            // This is true only when the button is down now and was up in the previous snapshot. A
            // held button reports true for a single Update.
            return (_currentPadState.IsButtonDown(button) && _lastPadState.IsButtonUp(button));
        }
    }
}
