/*
 * Stand-in for the ObjectPool plug-in (global ObjectPool): pools instances of prefabs.
 * CreatePool makes inactive instances ahead of time under the pool's own object; Spawn takes one
 * (or instantiates a new one when the pool is empty), puts it under the given parent at the given
 * local position and activates it; Recycle deactivates it and returns it to its pool (an object
 * that no pool spawned is destroyed instead); RecycleAll returns every live instance of a prefab,
 * and GetSpawned lists them. ObjectPoolExtensions offers the same calls on the objects themselves.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class ObjectPool : MonoBehaviour
{
	private static ObjectPool _instance;

	private readonly Dictionary<GameObject, List<GameObject>> pooledObjects = new Dictionary<GameObject, List<GameObject>>();
	private readonly Dictionary<GameObject, GameObject> spawnedObjects = new Dictionary<GameObject, GameObject>();

	private static ObjectPool instance
	{
		get
		{
			if (!_instance)
			{
				_instance = FindObjectOfType<ObjectPool>();
				if (!_instance)
					_instance = new GameObject("ObjectPool").AddComponent<ObjectPool>();
			}
			return _instance;
		}
	}

	public static bool HasInstance
	{
		get { return _instance; }
	}

	private void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	public static void CreatePool<T>(T prefab, int initialPoolSize) where T : Component
	{
		CreatePool(prefab.gameObject, initialPoolSize);
	}

	public static void CreatePool(GameObject prefab, int initialPoolSize)
	{
		if (prefab == null || instance.pooledObjects.ContainsKey(prefab))
			return;
		var list = new List<GameObject>();
		for (int i = 0; i < initialPoolSize; i++)
		{
			var obj = Instantiate(prefab);
			obj.transform.SetParent(instance.transform, false);
			obj.SetActive(false);
			list.Add(obj);
		}
		instance.pooledObjects.Add(prefab, list);
	}

	public static T Spawn<T>(T prefab) where T : Component
	{
		return Spawn(prefab, null, Vector3.zero, Quaternion.identity);
	}

	public static T Spawn<T>(T prefab, Transform parent) where T : Component
	{
		return Spawn(prefab, parent, Vector3.zero, Quaternion.identity);
	}

	public static T Spawn<T>(T prefab, Transform parent, Vector3 position) where T : Component
	{
		return Spawn(prefab, parent, position, Quaternion.identity);
	}

	public static T Spawn<T>(T prefab, Transform parent, Vector3 position, Quaternion rotation) where T : Component
	{
		return Spawn(prefab.gameObject, parent, position, rotation).GetComponent<T>();
	}

	public static GameObject Spawn(GameObject prefab)
	{
		return Spawn(prefab, null, Vector3.zero, Quaternion.identity);
	}

	public static GameObject Spawn(GameObject prefab, Transform parent)
	{
		return Spawn(prefab, parent, Vector3.zero, Quaternion.identity);
	}

	public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position)
	{
		return Spawn(prefab, parent, position, Quaternion.identity);
	}

	/// <summary>Takes an instance of the prefab from its pool, or instantiates one when the prefab has no pool or the pool is empty.</summary>
	public static GameObject Spawn(GameObject prefab, Transform parent, Vector3 position, Quaternion rotation)
	{
		List<GameObject> list;
		if (!instance.pooledObjects.TryGetValue(prefab, out list))
		{
			var unpooled = Instantiate(prefab);
			place(unpooled, parent, position, rotation);
			return unpooled;
		}

		GameObject obj = null;
		while (obj == null && list.Count > 0)
		{
			// instances destroyed with their scene are dropped
			obj = list[list.Count - 1];
			list.RemoveAt(list.Count - 1);
		}
		if (obj == null)
			obj = Instantiate(prefab);
		place(obj, parent, position, rotation);
		instance.spawnedObjects[obj] = prefab;
		obj.SetActive(true);
		return obj;
	}

	private static void place(GameObject obj, Transform parent, Vector3 position, Quaternion rotation)
	{
		obj.transform.SetParent(parent, false);
		obj.transform.localPosition = position;
		obj.transform.localRotation = rotation;
	}

	public static void Recycle<T>(T obj) where T : Component
	{
		Recycle(obj.gameObject);
	}

	/// <summary>Returns a spawned instance to its pool; an object that no pool spawned is destroyed.</summary>
	public static void Recycle(GameObject obj)
	{
		GameObject prefab;
		if (!instance.spawnedObjects.TryGetValue(obj, out prefab))
		{
			Destroy(obj);
			return;
		}
		instance.spawnedObjects.Remove(obj);
		instance.pooledObjects[prefab].Add(obj);
		obj.transform.SetParent(instance.transform, false);
		obj.SetActive(false);
	}

	/// <summary>The live (spawned, not recycled) instances of the prefab.</summary>
	public static List<GameObject> GetSpawned(GameObject prefab)
	{
		return instance.spawnedObjects.Where(pair => pair.Value == prefab && pair.Key != null).Select(pair => pair.Key).ToList();
	}

	public static void RecycleAll<T>(T prefab) where T : Component
	{
		RecycleAll(prefab.gameObject);
	}

	public static void RecycleAll(GameObject prefab)
	{
		foreach (var spawned in instance.spawnedObjects.Where(pair => pair.Value == prefab).Select(pair => pair.Key).ToList())
		{
			if (spawned == null)
				instance.spawnedObjects.Remove(spawned);
			else
				Recycle(spawned);
		}
	}
}

public static class ObjectPoolExtensions
{
	public static T Spawn<T>(this T prefab, Transform parent) where T : Component
	{
		return ObjectPool.Spawn(prefab, parent);
	}

	public static void Recycle<T>(this T obj) where T : Component
	{
		ObjectPool.Recycle(obj);
	}

	public static List<GameObject> GetSpawned(this GameObject prefab)
	{
		return ObjectPool.GetSpawned(prefab);
	}
}
