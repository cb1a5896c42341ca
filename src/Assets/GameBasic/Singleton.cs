/*
 * MonoBehaviour base keeping one persistent instance per type: Instance finds or creates it, and
 * Awake keeps the first and destroys later duplicates.
 */
using UnityEngine;

public class Singleton<T> : MonoBehaviour where T : Component
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) {
				instance = FindObjectOfType<T>();
				if (instance == null) {
					GameObject obj = new GameObject();
					obj.name = typeof(T).Name;
					instance = obj.AddComponent<T>();
				}
			}
            return instance;
		}
	}

	public virtual void Awake()
	{
		if (instance == null || instance == this) {
			instance = this as T;
			DontDestroyOnLoad(gameObject);
		} else {
			Destroy(gameObject);
		}
	}
}
