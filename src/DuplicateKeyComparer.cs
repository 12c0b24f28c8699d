using System;
using System.Collections.Generic;

/// <summary>
/// Never answers 0, so a SortedList keeps equal keys; an equal key goes after those already there.
/// </summary>
public class DuplicateKeyComparer<T> : IComparer<T> where T : IComparable<T>
{
    public int Compare(T x, T y)
    {
        int result = x.CompareTo(y);
        return result == 0 ? -1 : result;
    }
}
