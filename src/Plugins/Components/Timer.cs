/*
 * Coroutine helpers that run a callback after a delay. Each one must be passed to StartCoroutine,
 * and a null callback is skipped.
 */
using System;
using UnityEngine;
using System.Collections;

// Timer helper functions
// usage:
// StartCoroutine( Timer.Start( time, function ) );
public class Timer
{
	public static IEnumerator Start( float duration, System.Action callback ) {
		return Start( duration, false, callback );
	}

	/// <summary>
	/// WaitForSeconds uses scaled time. With repeat set to true the loop never ends, so the caller
	/// has to stop the coroutine.
	/// </summary>
	public static IEnumerator Start( float duration, bool repeat, System.Action callback ) {
		do {
			yield return new WaitForSeconds( duration );
			if ( callback != null )
				callback();
		} while ( repeat );
	}

	public static IEnumerator StartRealtime( float time, System.Action callback ) {
		var start = Time.realtimeSinceStartup;
		// Polls Time.realtimeSinceStartup once per frame, so this delay ignores Time.timeScale and
		// keeps running while the game is paused.
		while ( Time.realtimeSinceStartup < start + time ) {
			yield return null;
		}
		if ( callback != null )
			callback();
	}

	public static IEnumerator NextFrame( System.Action callback ) {
		// Fires after rendering of the current frame has finished, not at the start of the next
		// one.
		yield return new WaitForEndOfFrame();
		if ( callback != null )
			callback();
	}
}
