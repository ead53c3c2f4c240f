// Plays the engine's part for the game's scripts, as a scene would: creates the objects, sets
// their serialized fields, and sends the messages the engine sends, frame by frame.
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using XInputDotNetPure;

// A fixed seed makes the random choices, such as those made by RandomizePoints, print the same on
// every run.
UnityEngine.Random.InitState (42);

// A spline path: a traverser drawing on a RageSpline, a leader and followers moving along it.
var pathObject = new GameObject ();
var rageSpline = pathObject.AddComponent<RageSpline> ();
var traverser = pathObject.AddComponent<SplineTraverser> ();
// The traverser's fields are not public, so they are set by reflection, as the engine would set
// them from a scene before it sends Awake.
SetSerializedField (traverser, "rageSpline", rageSpline);
SetSerializedField (traverser, "speed", 20f);
// The engine's order is kept: Awake, then Initialize with a 100 by 100 rect and the default time
// base, then Start.
pathObject.SendMessage ("Awake");
traverser.Initialize (new Rect (0, 0, 100, 100), TimeBaseSingleton<TimeDefault>.Instance);
pathObject.SendMessage ("Start");
Console.WriteLine ("AddFollower x5: " + string.Join (" ", Enumerable.Range (0, 5).Select (i => traverser.AddFollower ())));
Console.WriteLine ("RageSpline: " + rageSpline.spline.points.Length + " control points, vertex density " + rageSpline.VertexDensity);
// The loop runs 300 fixed steps and prints every 60th, so five rows come out, at steps 60, 120,
// 180, 240 and 300.
for (int step = 1; step <= 300; step++) {
    pathObject.SendMessage ("FixedUpdate");
    if (step % 60 == 0) {
        Console.WriteLine ("step " + step + ": " + string.Join (" ", Enumerable.Range (0, 5).Select (i => traverser.GetPosition (i))) + ", " + rageSpline.spline.points.Length + " control points");
    }
}
var row = traverser.GetUncachedPositions (400);
// The largest distance between neighbouring samples among the 400 shows how evenly the uncached
// positions cover the path.
Console.WriteLine ("GetUncachedPositions (400): " + row [0] + " .. " + row [399] + ", largest gap " + Enumerable.Range (1, 399).Max (i => Vector2.Distance (row [i - 1], row [i])).ToString ("F4"));
traverser.RandomizePoints ();
Console.WriteLine ("RandomizePoints: leader at " + traverser.GetPosition (0) + ", path start " + (Vector2)rageSpline.spline.points [0].point);
pathObject.SendMessage ("FixedUpdate");
Console.WriteLine ("step 301: " + string.Join (" ", Enumerable.Range (0, 5).Select (i => traverser.GetPosition (i))));
// Unity's overloaded == reports a destroyed object as null, so this shows after which removal the
// traverser goes away.
for (int i = 5; i > 0; i--) {
    traverser.RemoveFollower ();
    Console.WriteLine ("RemoveFollower: traverser " + (traverser == null ? "destroyed" : "still there"));
}

// Gamepads: two pads read through GamepadInput, rumble asked for and sent after the frame.
var padObject = new GameObject ();
// The component is held as the GamepadInput base type, so every query below goes through that API.
GamepadInput input = padObject.AddComponent<GamepadInputXInput> ();
padObject.SendMessage ("Awake");
var buttons = new[] { GamepadInput.Button.A, GamepadInput.Button.RightBack };
var axes = (GamepadInput.Axis[])Enum.GetValues (typeof (GamepadInput.Axis));
for (int frame = 1; frame <= 3; frame++) {
    // Pad 1's A is held in frames 1 and 3 and let go in frame 2, so frame 2 should show an up and
    // frame 3 a down. Pad 2's right shoulder, read as RightBack, is held only in frame 2.
    GamePad.States [0].Buttons.A = frame == 2 ? ButtonState.Released : ButtonState.Pressed;
    GamePad.States [1].Buttons.RightShoulder = frame == 2 ? ButtonState.Pressed : ButtonState.Released;
    // The stick's Y rises by 0.25 each frame: 0.25, 0.50, 0.75.
    GamePad.States [0].ThumbSticks.Left = new GamePadThumbStick { X = 0.5f, Y = 0.25f * frame };
    GamePad.States [1].Triggers = new GamePadTriggers { Left = 0.2f, Right = 0.3f * frame };
    padObject.SendMessage ("Update");
    for (int pad = 1; pad <= 2; pad++) {
        Console.WriteLine ("frame " + frame + " pad " + pad + ": " + string.Join ("; ", buttons.Select (b => b + " held " + input.GetButton (pad, b) + " down " + input.GetButtonDown (pad, b) + " up " + input.GetButtonUp (pad, b)))
            + "; axes " + string.Join (" ", axes.Select (a => a + " " + input.GetAxis (pad, a).ToString ("F2"))));
    }
    Console.WriteLine ("frame " + frame + " any pad: " + string.Join ("; ", buttons.Select (b => b + " held " + input.GetButton (b) + " down " + input.GetButtonDown (b) + " up " + input.GetButtonUp (b))));
    if (frame < 3) {
        // Two requests are made for pad 1 in frames 1 and 2 only. In frame 1 they should give the
        // motors 0.2/0.5, the stronger of each pair. Frame 3 asks for nothing, to show what the
        // motors keep.
        input.SetLowestVibrationThisFrame (1, 0.2f * frame, 0.1f);
        input.SetLowestVibrationThisFrame (1, 0.1f, 0.5f);
    }
    // Rumble reaches GamePad's motor arrays only in LateUpdate, after the frame's requests.
    padObject.SendMessage ("LateUpdate");
    Console.WriteLine ("frame " + frame + " motors: " + Motors ());
}
// Destroying the object should zero every pad's motors.
UnityEngine.Object.Destroy (padObject);
Console.WriteLine ("destroyed: motors " + Motors ());

// Index 0 of the motor arrays is pad 1 and index 1 is pad 2.
static string Motors ()
{
    return "pad 1 " + GamePad.LeftMotors [0] + "/" + GamePad.RightMotors [0] + ", pad 2 " + GamePad.LeftMotors [1] + "/" + GamePad.RightMotors [1];
}

static void SetSerializedField (object component, string name, object value)
{
    component.GetType ().GetField (name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue (component, value);
}
