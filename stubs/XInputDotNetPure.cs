// Stand-in for the XInput gamepad driver and its pads: a plain replacement. The pads' side is
// played through the public arrays: States is what each pad reports, LeftMotors and RightMotors
// what its motors were last set to.
namespace XInputDotNetPure
{
    public enum PlayerIndex
    {
        One,
        Two,
        Three,
        Four
    }

    /// <summary>Released is the default, so that a pad nobody touched reads released.</summary>
    public enum ButtonState
    {
        Released,
        Pressed
    }

    public struct GamePadButtons
    {
        public ButtonState A, B, X, Y, Start, Back, LeftShoulder, RightShoulder;
    }

    public struct GamePadThumbStick
    {
        public float X, Y;
    }

    public struct GamePadThumbSticks
    {
        public GamePadThumbStick Left, Right;
    }

    public struct GamePadTriggers
    {
        public float Left, Right;
    }

    public struct GamePadState
    {
        public GamePadButtons Buttons;
        public GamePadThumbSticks ThumbSticks;
        public GamePadTriggers Triggers;
    }

    public static class GamePad
    {
        public static readonly GamePadState[] States = new GamePadState[4];
        public static readonly float[] LeftMotors = new float[4];
        public static readonly float[] RightMotors = new float[4];

        public static GamePadState GetState (PlayerIndex playerIndex)
        {
            return States [(int)playerIndex];
        }

        public static void SetVibration (PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            LeftMotors [(int)playerIndex] = leftMotor;
            RightMotors [(int)playerIndex] = rightMotor;
        }
    }
}
