/*
 * Two static hashtables shared across the assembly through this class.
 */
using System.Collections;

class SharedTables
{
    internal static System.Collections.Hashtable Primary;
    internal static System.Collections.Hashtable Secondary;
}
