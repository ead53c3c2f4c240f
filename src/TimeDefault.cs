using UnityEngine;

/// <summary>
/// The engine's own frame time.
/// </summary>
public class TimeDefault : TimeBase
{
    public override float DeltaTime {
        get {
            return Time.deltaTime;
        }
    }
}
