// Stand-in for the XNA framework (Microsoft.Xna.Framework 3): only the types and members that the
// component pack and the studio use. The keyboard and the pads are devices: each reports the state
// last set for it by whoever stands in for the device (a test).
using System;

namespace Microsoft.Xna.Framework
{
    public struct Vector2
    {
        public float X;
        public float Y;

        public Vector2(float x, float y)
        {
            X = x;
            Y = y;
        }

        public static bool operator ==(Vector2 a, Vector2 b)
        {
            return a.X == b.X && a.Y == b.Y;
        }

        public static bool operator !=(Vector2 a, Vector2 b)
        {
            return !(a == b);
        }
    }

    public struct BoundingSphere
    {
        public Vector2 Center;
        public float Radius;
    }

    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four,
    }
}

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color
    {
        public byte R;
        public byte G;
        public byte B;
        public byte A;

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public override string ToString()
        {
            return "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";
        }
    }
}

namespace Microsoft.Xna.Framework.Content
{
    /// <summary>
    /// Empty here, so nothing can be loaded through it, while XNA's ContentManager loads built
    /// assets by name.
    /// </summary>
    public class ContentManager
    {
    }
}

namespace Microsoft.Xna.Framework.Input
{
    public enum Keys
    {
        Space = 32,
        Left = 37,
        Up = 38,
        Right = 39,
        Down = 40,
    }

    [Flags]
    public enum Buttons
    {
        /// <summary>
        /// XNA gives A, B, X and Y the values 4096, 8192, 16384 and 32768 and uses 1 to 8 for the
        /// directional pad, so only the names match XNA here, not the numbers.
        /// </summary>
        A = 1,
        B = 2,
        X = 4,
        Y = 8,
        Start = 16,
        Back = 32,
    }

    public struct KeyboardState
    {
        Keys[] _pressed;

        public KeyboardState(params Keys[] pressed)
        {
            _pressed = pressed;
        }

        public bool IsKeyDown(Keys key)
        {
            return _pressed != null && Array.IndexOf(_pressed, key) >= 0;
        }
    }

    public static class Keyboard
    {
        static KeyboardState _state;

        public static KeyboardState GetState()
        {
            return _state;
        }

        public static void SetState(KeyboardState state)
        {
            _state = state;
        }
    }

    public struct GamePadThumbSticks
    {
        public Vector2 Left;
        public Vector2 Right;
    }

    public struct GamePadState
    {
        Buttons _down;
        public GamePadThumbSticks ThumbSticks;

        public GamePadState(Vector2 leftStick, Vector2 rightStick, Buttons down)
        {
            ThumbSticks.Left = leftStick;
            ThumbSticks.Right = rightStick;
            _down = down;
        }

        public bool IsButtonDown(Buttons button)
        {
            return (_down & button) == button;
        }

        public bool IsButtonUp(Buttons button)
        {
            return !IsButtonDown(button);
        }
    }

    public static class GamePad
    {
        static GamePadState[] _states = new GamePadState[4];

        public static GamePadState GetState(PlayerIndex player)
        {
            return _states[(int)player];
        }

        public static void SetState(PlayerIndex player, GamePadState state)
        {
            _states[(int)player] = state;
        }
    }
}
