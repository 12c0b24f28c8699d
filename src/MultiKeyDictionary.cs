using System.Collections.Generic;
 
// =============================================================================
//  CLASS:  MultiKeyDictionary
// -----------------------------------------------------------------------------
/// <summary>
/// Implements a dictionary with two keys. This generic class is a dictionary of
/// dictionaries.
/// </summary>
// =============================================================================
public class MultiKeyDictionary<T1, T2, T3> : Dictionary<T1, Dictionary<T2,T3>>
{
  /// <summary>
  /// Reading an unseen key adds an empty inner dictionary, so this getter never returns null and
  /// grows the outer map. This indexer hides the base one and has no setter, so assignment needs
  /// the base type.
  /// </summary>
  public new Dictionary<T2,T3> this[T1 key]
  {
    get
    {
      if (!ContainsKey(key))
        Add(key, new Dictionary<T2,T3>());

      Dictionary<T2,T3> dict;
      TryGetValue(key, out dict);
      return dict;
    }
  }

  /// <summary>
  /// Adds no entries. A missing outer key returns false.
  /// </summary>
  public bool ContainsKey (T1 key1, T2 key2)
  {
    Dictionary<T2,T3> dict;
    TryGetValue(key1, out dict);
    if (dict == null)
      return false;

    return dict.ContainsKey(key2);
  }
}
