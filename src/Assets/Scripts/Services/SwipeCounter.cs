/*
 * Counts swipes in static state and shows swipes per minute and fast swipes per minute on a label.
 * A swipe counts as fast when it is registered within 0.6 seconds of the previous one.
 */
using UnityEngine.UI;
using UnityEngine;

public class SwipeCounter : MonoBehaviour
{
	public Text lbl;
  public static SwipeCounter Instance;

	static int _swipes = 0, _fastSwipes = 0;
	static float lastSwipeRegTime;
	static float startTime;

	public static int SwipesCount
	{
		get { return _swipes; }
		set 
    { 
      _swipes = value;
			
			if (Time.unscaledTime - lastSwipeRegTime < 0.6f) _fastSwipes++;
			lastSwipeRegTime = Time.unscaledTime;
			UpdateLabel();
		}
	}

  static void UpdateLabel()
	{
    if (!SwipeCounter.Instance)
      return;

		// The rates are taken over unscaled time since the last Reset.
		float spm = (_swipes / (Time.unscaledTime - startTime)) * 60;
		float fspm = (_fastSwipes / (Time.unscaledTime - startTime)) * 60;
    Instance.lbl.text = spm.ToString("0.0") + " / " + fspm.ToString("0.0") + " SPM";
	}
	
	public static void Reset() { 
		_swipes = _fastSwipes = 0;
		startTime = Time.unscaledTime;
		// Backdating by 10 seconds keeps the first swipe after Reset from counting as fast.
		lastSwipeRegTime = Time.unscaledTime - 10;
	}

  void Awake()
  {
    Instance = this;
  }
}
