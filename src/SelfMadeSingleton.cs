using UnityEngine;

/// <summary>
/// A manager that the scene does not hold: the first use of Instance makes it on an object of its own, kept across
/// scene loads. A second copy removes itself when it wakes.
/// </summary>
public abstract class SelfMadeSingleton<T> : MonoBehaviour where T : SelfMadeSingleton<T>
{
	private static T instance;

	public static T Instance
	{
		get
		{
			if (instance == null) {
				GameObject go = new GameObject(typeof(T).Name);
				DontDestroyOnLoad(go);
				instance = go.AddComponent<T>();
			}
			return instance;
		}
	}

	void Awake()
	{
		if (instance != null && instance != this) {
			Destroy(this);
			return;
		}
		instance = (T)this;
	}
}
