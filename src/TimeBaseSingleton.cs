/// <summary>
/// One shared instance per TimeBase type.
/// </summary>
public static class TimeBaseSingleton<T> where T : TimeBase, new()
{
    public static readonly T Instance = new T ();
}
