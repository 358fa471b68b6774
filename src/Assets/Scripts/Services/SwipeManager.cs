/*
 * Classifies pointer movement each frame into a static swipe direction and speed that other code
 * reads. A press below the top 15% of the screen starts a session. Each held frame measures
 * movement since the previous frame as a fraction of ScreenLength and accumulates average speed.
 * It sets swipeDirection only when the scaled length reaches minSwipeLength. Release marks Ended,
 * and OnDisable clears everything.
 */
using UnityEngine;

public enum Swipe { None, Up, Down, Left, Right, Ended }
public class SwipeManager : MonoBehaviour {


  public float sensetivity = 0;
  
  private Vector2 firstPressPos;
  private Vector2 secondPressPos;
  private Vector2 currentSwipe;
  private Vector2 lastPos;
  
  public static Swipe swipeDirection;
  // dist
  public static float SwipeLength;
  // delta, s
  public static float SwipeTime = 0;
  // // dist / s
  public static float SwipeSpeed;

  bool isSwiping;

  /// <summary>
  /// Screen width in portrait and height otherwise, fixed at Start.
  /// </summary>
  [System.NonSerialized]
  public float ScreenLength;

  float totalSwipeLen;
  float totalSwipeTime;

  public float minSwipeLength = 200f;
  public float k = 1f;

  void Start()
  {
    if (Screen.orientation == ScreenOrientation.Portrait || Screen.orientation == ScreenOrientation.PortraitUpsideDown)
      ScreenLength = Screen.width;
    else
      ScreenLength = Screen.height;
  }
  
  void Update()
  {
    DetectSwipe();
  }

  void OnDisable()
  {
    firstPressPos = secondPressPos = currentSwipe = lastPos = Vector2.zero;
    swipeDirection = Swipe.None;
    SwipeLength    = 0;
    SwipeTime      = 0;
    SwipeSpeed     = 0;
    totalSwipeLen  = 0;
    totalSwipeTime = 0;
    isSwiping      = false;
  }
  
  public void DetectSwipe()
	{
    if (Input.GetMouseButtonDown(0))
    {
      // mousePosition y grows upward, so this rejects presses in the top 15% of the screen.
      if (Input.mousePosition.y < Screen.height * 0.85f)
      {
        firstPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        lastPos = firstPressPos;
        isSwiping = true;

        //reset stats
        SwipeTime = 0f;
        SwipeSpeed = 0f;
        totalSwipeLen  = 0f;
        totalSwipeTime = 0f;
      }
		}
    else if (Input.GetMouseButtonUp(0))
    {
      if (this.isSwiping)
      { //ended session
        swipeDirection = Swipe.Ended;
      }
      else
      {
        SwipeLength = 0;
        SwipeTime = 0;
        SwipeSpeed = 0;
        swipeDirection = Swipe.None;
      }
      isSwiping = false;
      totalSwipeLen = 0f;
      totalSwipeTime = 0f;
    }
    else if(isSwiping)
    {
      secondPressPos = new Vector2(Input.mousePosition.x, Input.mousePosition.y);

      //create vector from the first and ssecond point
      currentSwipe = new Vector2(secondPressPos.x - lastPos.x, secondPressPos.y - lastPos.y);
      lastPos = secondPressPos;

      SwipeLength = currentSwipe.magnitude / ScreenLength;
      SwipeTime  += Time.unscaledDeltaTime;

      totalSwipeLen += SwipeLength;
      totalSwipeTime += Time.unscaledDeltaTime;
      // This is the session-average speed in screen lengths per second, taken before sensitivity
      // scaling.
      SwipeSpeed = totalSwipeLen / totalSwipeTime;

      // With the default sensetivity of 0, SwipeLength becomes 0 and never reaches minSwipeLength,
      // so direction stays None. For example, 0.01 screen lengths times 30000 gives 300, which
      // passes 200.
      SwipeLength *= this.sensetivity;

      if (SwipeLength < minSwipeLength)
      {
        swipeDirection = Swipe.None;
        return;
      }

      currentSwipe.Normalize();

      //swipe upwards
      if (currentSwipe.y > 0f && currentSwipe.x > -this.k && currentSwipe.x < this.k)
      {
        swipeDirection = Swipe.Up;
      }
      //swipe down
      if (currentSwipe.y < 0f && currentSwipe.x > -this.k && currentSwipe.x < this.k)
      {
        swipeDirection = Swipe.Down;
      }
      //swipe left
      if (currentSwipe.x < 0f && currentSwipe.y > -this.k && currentSwipe.y < this.k)
      {
        swipeDirection = Swipe.Left;
      }
      //swipe right
      if (currentSwipe.x > 0f && currentSwipe.y > -this.k && currentSwipe.y < this.k)
      {
        swipeDirection = Swipe.Right;
      }
    }
    else
    { //nothing - nulling all

      swipeDirection = Swipe.None;
      SwipeLength = 0;
      SwipeTime = 0;
      SwipeSpeed = 0;
      totalSwipeLen = 0;
      totalSwipeTime = 0;
    }
	}

}
