namespace ProjectGlobals
{
    /// <summary>
    /// Denotes a delegate with no arguments.
    /// </summary>
    public delegate void NoArgsEvent();
}
