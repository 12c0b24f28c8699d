using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[AddComponentMenu("DRATEREX/DRATEREX Engine")]
public class DPEngine : MonoBehaviour
{

	// World scale: each block (i.e. tile) is treated as 2 units in height and width, not 1.
	public static float Scale = 2f;

	//
	// Entities are stored in several different Dictionaries so
	// that we can find them when we need them.
	//
	
	static List<DPEntity> entities = new List<DPEntity>();
	static Dictionary<System.Type, uint> _classCount = new Dictionary<System.Type, uint>();
	static Dictionary<string, uint> _typeCount = new Dictionary<string, uint>();
	internal static Dictionary<string, DPEntity> _typeFirst = new Dictionary<string, DPEntity>();
	internal static Dictionary<string, DPEntity> _entityNames = new Dictionary<string, DPEntity>();

	/**
	 * Gets the mouse position in 3d space
	 */
	public static Vector3 MousePos()
	{
		Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
		Vector3 mousePos = new Vector3(0, 0, 0);
		// Intersects the mouse ray with the z=0 plane, which works with a perspective camera, and
		// returns the origin if the ray misses.
		Plane plane = new Plane(Vector3.forward, Vector3.zero);
		float dist;
		if (plane.Raycast(ray, out dist))
		{
			mousePos = ray.GetPoint(dist);
		}
		return mousePos;
	}

	public static Vector3 MousePos2()
	{
		return Camera.main.ScreenToWorldPoint(Input.mousePosition);
	}

	void Awake() {
		UpdateNavigationMesh();
	}

	public void UpdateNavigationMesh() {
	}

	void OnDisable() {
		// The static registries outlive the component, so they are replaced here to avoid carrying
		// stale entities into the next scene.
		entities = new List<DPEntity>();
		_classCount = new Dictionary<System.Type, uint>();
		_typeCount = new Dictionary<string, uint>();
		_typeFirst = new Dictionary<string, DPEntity>();
		_entityNames = new Dictionary<string, DPEntity>();

		Messenger.Cleanup();
	}

	/// <summary>
	/// Counts how many Entities of a type are currently in memory.
	/// TypeCount("Dog") would tell you how many Entities exist whose type is "Dog".
	/// </summary>
	public static uint TypeCount(string type)
	{
		if ( _typeCount.ContainsKey(type) )
			return _typeCount[type];
		return 0;
	}

	/// <summary>
	/// Counts how many Entities of a class are currently in memory.
	/// </summary>
	public static uint ClassCount(System.Type type)
	{
		if ( _classCount.ContainsKey(type) )
			return _classCount[type];
		return 0u;
	}

	/// <summary>
	/// Access the first Entity in the list of a type. E.g. TypeFirst("Dog") would retrieve the first "Dog" Entity in that list.
	/// </summary>
	public static DPEntity TypeFirst(string type)
	{
		if ( _typeFirst.ContainsKey(type) )
			return _typeFirst[type];
		return null;
	}

	/// <summary>
	/// How many different Entity Types are currently in memory. If there are two Dogs, because they're both of the type "Dog",
	/// they'd count as one.
	/// </summary>
	public static int uniqueTypes
	{
		get { return _typeCount.Values.Count(c => c > 0); }
	}

	/// <summary>
	/// Retrieves an Entity by name.
	/// </summary>
	public static DPEntity GetInstance(string name)
	{
		if ( _entityNames.ContainsKey(name) )
			return _entityNames[name];
		return null;
	}



	//
	// These functions add/remove entity references to the dictionaries.
	//

	public static void UnregisterName(DPEntity e)
	{
		if ( !_entityNames.ContainsKey(e.gameObject.name) ) return;

		// Only removes the entry if it still points at e, since a later entity with the same name
		// may have overwritten it.
		if ( _entityNames[e.gameObject.name] == e ) {
			_entityNames.Remove(e.gameObject.name);
		}
	}

	public static void RegisterName(DPEntity e)
	{
		// Names are unique keys, so registering a second entity with the same name replaces the
		// first.
		_entityNames[e.gameObject.name] = e;
	}

	public static void RemoveType(DPEntity e)
	{
		// first reference removed, make the next reference the first.
		if( _typeFirst.ContainsKey(e.type) && _typeFirst[e.type] == e ) {
			// When e is the head, the next entity takes over, and the key maps to null once the
			// last one goes.
			_typeFirst[e.type] = e._typeNext;
		}

		// either way, if an object is before or after it remove the reference to e.
		if ( e._typeNext != null ) {
			e._typeNext._typePrev = e._typePrev;
		}
		if ( e._typePrev != null ) {
			e._typePrev._typeNext = e._typeNext;
		}

		// e doesn't have to know now.
		e._typeNext = e._typePrev = null;

		// decrement count
		if ( _typeCount.ContainsKey(e.type) ) {
			// The count only decreases, so a type with zero entities stays a key; uniqueTypes
			// skips those.
			_typeCount[e.type]--;
		}
	}

	public static void AddType(DPEntity e)
	{
		// New entities are pushed onto the head, so TypeFirst returns the most recently added
		// entity of a type.
		if ( _typeFirst.ContainsKey(e.type) && _typeFirst[e.type] != null ) {
			_typeFirst[e.type]._typePrev = e;
			e._typeNext = _typeFirst[e.type];
			_typeCount[e.type]++;
		} else {
			e._typeNext = null;
			// A head of null after removals resets the count to 1, which matches the empty list.
			_typeCount[e.type] = 1;
		}

		e._typePrev = null;
		_typeFirst[e.type] = e;
	}

	public static void AddEntity(DPEntity dpe) {
		entities.Add(dpe);
		_classCount[dpe.GetType()] = ClassCount(dpe.GetType()) + 1;
		// Entities without a type or name are kept in the list but are not reachable through the
		// lookups.
		if ( dpe.type != null )
			AddType(dpe);
		if ( dpe.name != null )
			RegisterName(dpe);
	}
	
	public static void RemoveEntity(DPEntity dpe) {
		entities.Remove(dpe);
		// Once OnDisable has cleared the counts, entities still being removed leave them alone.
		if ( _classCount.ContainsKey(dpe.GetType()) )
			_classCount[dpe.GetType()]--;

		if ( dpe.type != null )
			RemoveType(dpe);
		if ( dpe.gameObject.name != null )
			UnregisterName(dpe);
	}
}
