namespace PowerAwareWindowClassLibrary
{
    /// <summary>
    /// The active Windows power scheme: Balanced, Power saver or High performance.
    /// </summary>
    public enum PowerPlan
    {
        Automatic,
        PowerSaver,
        HighPerformance
    }
}
