/*
 * Checks GamepadInputXInput against a fake GamePad whose static States and motor arrays the tests
 * write and read directly. Each test builds a fresh component whose secondary Y is reversed. It
 * then drives frames by sending Update and LateUpdate. Pads are numbered from 1 in the input API
 * but indexed from 0 in GamePad's arrays, so States[0] is pad 1.
 */
using System;
using System.Reflection;
using UnityEngine;
using XInputDotNetPure;
using Xunit;
using Button = GamepadInput.Button;
using Axis = GamepadInput.Axis;

public class GamepadInputXInputTests
{
    readonly GameObject gameObject = new GameObject ();
    readonly GamepadInput input;

    /// <summary>
    /// As a scene would: two pads, the right stick's Y reversed, woken; the pads untouched.
    /// </summary>
    public GamepadInputXInputTests ()
    {
        // xUnit makes a new instance for each test, but GamePad's arrays are static, so they are
        // cleared here to keep one test's presses and rumble from leaking into the next.
        Array.Clear (GamePad.States);
        Array.Clear (GamePad.LeftMotors);
        Array.Clear (GamePad.RightMotors);
        var xinput = gameObject.AddComponent<GamepadInputXInput> ();
        // The field is private, so it is set by reflection under its own name before Awake, as a
        // serialized value would be.
        typeof (GamepadInputXInput).GetField ("axisSecordaryYReversed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue (xinput, true);
        gameObject.SendMessage ("Awake");
        input = xinput;
    }

    /// <summary>One frame in the engine's order: Update, the game's scripts, LateUpdate.</summary>
    void Frame (Action scripts = null)
    {
        gameObject.SendMessage ("Update");
        if (scripts != null) {
            scripts ();
        }
        gameObject.SendMessage ("LateUpdate");
    }

    static void Press (int pad, string field, ButtonState state)
    {
        // GamePadButtons is a struct, so it is boxed first. Reflection then changes that box, and
        // the box is copied back, since setting a field on an unboxed copy would be lost.
        object buttons = GamePad.States [pad].Buttons;
        typeof (GamePadButtons).GetField (field).SetValue (buttons, state);
        GamePad.States [pad].Buttons = (GamePadButtons)buttons;
    }

    [Fact]
    public void EachButtonIsReadFromItsOwnFieldGoingDownAndUpForOneFrame ()
    {
        // The names are indexed by (int)button, so Button must run A, B, X, Y, Start, Back,
        // LeftBack, RightBack from zero, in the same order as these GamePad fields.
        var fields = new[] { "A", "B", "X", "Y", "Start", "Back", "LeftShoulder", "RightShoulder" };
        for (var button = Button.A; button <= Button.RightBack; button++) {
            // The first loop turns on one button on pad 1 and asserts that it alone reads as held,
            // with a down on the first frame only. On release it reads an up for exactly one
            // frame.
            Press (0, fields [(int)button], ButtonState.Pressed);
            Frame ();
            for (var other = Button.A; other <= Button.RightBack; other++) {
                Assert.Equal (other == button, input.GetButton (1, other));
            }
            Assert.True (input.GetButtonDown (1, button));

            Frame ();
            Assert.True (input.GetButton (1, button));
            Assert.False (input.GetButtonDown (1, button));

            Press (0, fields [(int)button], ButtonState.Released);
            Frame ();
            Assert.False (input.GetButton (1, button));
            Assert.True (input.GetButtonUp (1, button));

            Frame ();
            Assert.False (input.GetButtonUp (1, button));
        }
    }

    [Fact]
    public void ButtonsOnAnyPadIncludeTheSecondWhichIsReadApart ()
    {
        // States[1] is pad 2. Any-pad queries must see its B while pad 1 reads false.
        Press (1, "B", ButtonState.Pressed);
        Frame ();
        Assert.True (input.GetButton (Button.B));
        Assert.True (input.GetButtonDown (Button.B));
        Assert.False (input.GetButton (1, Button.B));
        Assert.True (input.GetButton (2, Button.B));
        Assert.False (input.GetButton (Button.A));

        Press (1, "B", ButtonState.Released);
        Frame ();
        Assert.False (input.GetButton (Button.B));
        Assert.False (input.GetButtonDown (Button.B));
        Assert.True (input.GetButtonUp (Button.B));
        // Pad 1 never held B, so it reports no up even though the any-pad query does.
        Assert.False (input.GetButtonUp (1, Button.B));
    }

    [Fact]
    public void AxesReadTheSticksWithReversedYAndTheTriggersAsOne ()
    {
        GamePad.States [0].ThumbSticks.Left = new GamePadThumbStick { X = 0.5f, Y = 0.25f };
        GamePad.States [0].ThumbSticks.Right = new GamePadThumbStick { X = -0.3f, Y = 0.6f };
        // The expected trigger axis, 0.5, matches the right trigger less the left: 0.7 - 0.2. It
        // is compared to 5 decimal places because that float subtraction is not exact.
        GamePad.States [0].Triggers = new GamePadTriggers { Left = 0.2f, Right = 0.7f };
        Frame ();

        Assert.Equal (0.5f, input.GetAxis (1, Axis.PrimaryX));
        Assert.Equal (0.25f, input.GetAxis (1, Axis.PrimaryY));
        Assert.Equal (-0.3f, input.GetAxis (1, Axis.SecondaryX));
        // With axisSecordaryYReversed set, the right stick's 0.6 must read as -0.6.
        Assert.Equal (-0.6f, input.GetAxis (1, Axis.SecondaryY));
        Assert.Equal (0.5f, input.GetAxis (1, Axis.Trigger), 5);
        Assert.Equal (0f, input.GetAxis (2, Axis.Trigger));
    }

    [Fact]
    public void RumbleRequestsCombineByTheStrongestReachThePadsInLateUpdateAndStopOnDestroy ()
    {
        gameObject.SendMessage ("Update");
        // Pad 1's two requests should combine motor by motor to the strongest, 0.2 left and 0.5
        // right. Nothing should reach the motors before LateUpdate.
        input.SetLowestVibrationThisFrame (1, 0.2f, 0.1f);
        input.SetLowestVibrationThisFrame (1, 0.1f, 0.5f);
        input.SetLowestVibrationThisFrame (2, 0.3f, 0.3f);
        Assert.Equal (0f, GamePad.LeftMotors [0]);
        gameObject.SendMessage ("LateUpdate");

        // The arrays hold four pads, and pads 3 and 4 stay at zero.
        Assert.Equal (new[] { 0.2f, 0.3f, 0, 0 }, GamePad.LeftMotors);
        Assert.Equal (new[] { 0.5f, 0.3f, 0, 0 }, GamePad.RightMotors);

        UnityEngine.Object.Destroy (gameObject);

        Assert.Equal (new float[4], GamePad.LeftMotors);
        Assert.Equal (new float[4], GamePad.RightMotors);
    }

    [Fact]
    public void RumbleNobodyAskedForKeepsItsStrength ()
    {
        Frame (() => input.SetLowestVibrationThisFrame (1, 0.2f, 0.5f));

        // A frame with no requests leaves the motors at 0.2/0.5 instead of dropping them.
        Frame ();
        Assert.Equal (0.2f, GamePad.LeftMotors [0]);
        Assert.Equal (0.5f, GamePad.RightMotors [0]);

        // Asking for -1 on the right motor leaves it at its previous 0.5, while the left motor
        // takes the new 0.8.
        Frame (() => input.SetLowestVibrationThisFrame (1, 0.8f, -1));
        Assert.Equal (0.8f, GamePad.LeftMotors [0]);
        Assert.Equal (0.5f, GamePad.RightMotors [0]);
    }

    [Fact]
    public void UnknownButtonOrAxisThrows ()
    {
        // A frame is run first so the pads have been read before the out-of-range queries, and the
        // NotImplementedException comes from the unknown enum value.
        Frame ();

        Assert.Throws<NotImplementedException> (() => input.GetButton (1, (Button)99));
        Assert.Throws<NotImplementedException> (() => input.GetAxis (1, (Axis)99));
    }
}
