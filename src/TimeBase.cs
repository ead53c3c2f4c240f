/// <summary>
/// Where a script takes its frame time from.
/// </summary>
public abstract class TimeBase
{
    public abstract float DeltaTime { get; }
}
