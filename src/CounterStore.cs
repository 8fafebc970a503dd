/// <summary>
/// Shares one static string-to-int counter map, which is null until assigned.
/// </summary>
internal static class CounterStore
{
    internal static System.Collections.Generic.Dictionary<string, int> Counters;
}
