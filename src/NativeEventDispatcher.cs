/// <summary>
/// Public static hook: callers assign or add handlers, and FireNewABTag invokes them.
/// </summary>
public static class NativeEventDispatcher
{
    /// <summary>
    /// The empty default lets firing with no added handlers do nothing.
    /// </summary>
    public static EventDelegate NewABTag = () => { };
    public delegate void EventDelegate();

    public static void FireNewABTag()
    {
        NewABTag();
    }
}
