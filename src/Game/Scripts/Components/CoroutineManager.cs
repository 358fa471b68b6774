/*
 * Lets static code start and stop coroutines through the one instance the constructor stores; that
 * instance must exist before any of these calls, and Stop ignores null.
 */
using System.Collections;
using UnityEngine;

public class CoroutineManager : MonoBehaviour
{
	static CoroutineManager _instance;

	public static CoroutineManager Instance {
		get { return _instance; }
	}

	CoroutineManager() {
		_instance = this;
	}

	public static Coroutine Create(IEnumerator routine) {
		return _instance.StartCoroutine(routine);
	}

	public static void StopAll() {
		_instance.StopAllCoroutines ();
	}

	public static void Stop(Coroutine coroutine) {
		if (coroutine == null) {
			return;
		}

		_instance.StopCoroutine (coroutine);
	}
}
