/*
 * Exposes one shared static string-to-integer map, which stays null until something assigns it.
 */
using System.Collections.Generic;
using System.Windows.Forms;

internal class CounterRegistry
{
    internal static Dictionary<string, int> Counts;
}
