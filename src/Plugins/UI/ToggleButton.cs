/*
 * A Button that switches its image between two sprites to show an on or off state. Awake is
 * guarded so that TurnON, TurnOFF and Toggle can call it before Unity runs it, which makes sure
 * the Button reference is ready.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[RequireComponent(typeof(Button))]
public class ToggleButton : MonoBehaviour 
{
	private bool _isAwake;

	public Sprite img_ON;
	public Sprite img_OFF;

	[Space(10)]
	public bool AutoStateChangeOnClick = true;

	private Button btn;
	public Button button { get { return btn; } }
	private bool isOn;

	void Awake () {
		if ( _isAwake ) return;
		_isAwake = true;

		btn = GetComponent<Button>();

		if ( AutoStateChangeOnClick ) {
			// With auto change enabled, each click flips the state through IsON.
			btn.onClick.AddListener(new UnityAction( ()=> {
				IsON = !IsON;
			}));
		}
	}

	public bool IsON {
		get { return isOn; }
		set {
			if ( value ) TurnON(); else TurnOFF();
		}
	}

	public void TurnON() {
		Awake ();
		isOn = true;
		btn.image.sprite = img_ON;
	}

	public void TurnOFF() {
		Awake ();
		isOn = false;		
		btn.image.sprite = img_OFF;
	}

	public void Toggle() {
		Awake ();
		// In auto mode the onClick listener already flips the state. Otherwise the state is
		// flipped here, and onClick is still invoked for any other listeners.
		if ( !AutoStateChangeOnClick ) {
			if ( isOn ) TurnOFF(); else TurnON();
		}
		btn.onClick.Invoke ();
	}

}
