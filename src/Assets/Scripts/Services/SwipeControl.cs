/*
 * Turns horizontal pointer drags into a paging control. While dragging, smoothValue follows the
 * pointer in page units. On release, currentValue snaps to a page chosen from drag momentum, or
 * moves one page on an edge tap. Otherwise smoothValue eases toward currentValue with SmoothDamp,
 * so callers read smoothValue for the animated position and currentValue for the selected page.
 */
using UnityEngine;
using System.Collections;

public class SwipeControl : MonoBehaviour {

  public bool controlEnabled = true;
  public bool allowInput = true;
  public bool clickEdgeToSwitch = true; // click left or right edge of screen to switch pages (HW specific)
  public bool skipAutoSetup = false;

  /// <summary>
  /// World-space width of one page; partFactor = 1 / partWidth converts world x into pages.
  /// </summary>
  public float partWidth = 0; //dependant of the number of category

  public int startValue = 0;
  /// <summary>
  /// The inverse of this matrix maps the flipped pointer position into the space of mouseRect and
  /// the edge rects.
  /// </summary>
  public Matrix4x4 matrix = Matrix4x4.identity;

  float partFactor = 1;

  public int currentValue = 0;
  public int maxValue;
  public Rect mouseRect;

  public Rect leftEdgeRectForClickSwitch;
  public Rect rightEdgeRectForClickSwitch;

  bool touched = false;
  /// <summary>
  /// Holds 1 while the current press began inside mouseRect, otherwise 0.
  /// </summary>
  int mouseStartArea = 0;

  public float smoothValue = 0f;
  float smoothStartPos = 0;

  /// <summary>
  /// Minimum distance, in pages, between the projected release position and currentValue before a
  /// release changes page.
  /// </summary>
  float smoothDragOffset = 0.2f;

  /// <summary>
  /// History of smoothValue with the newest entry at index 0, shifted once per dragged frame. Its
  /// average gives the drag momentum at release.
  /// </summary>
  float[] prevSmoothValue = new float[20];
  float lastSmoothValue;
  float realtimeStamp;

  float xVelocity;

  public float Velocuty
  {
    get { return this.xVelocity; }
  }

  public int LastMouseDataSize
  {
    get { return prevSmoothValue.Length; }
    // Resizing keeps the newest entries. Values below 1, or equal to the current size, are
    // ignored.
    set
    {
      if (this.prevSmoothValue.Length == value || value < 1)
        return;

      float[] newArr = new float[value];
      for (int i = 0; i < Mathf.Min(value, prevSmoothValue.Length); i++)
      {
        newArr[i] = prevSmoothValue[i];
      }
      prevSmoothValue = newArr;

    }
  }


  Vector2 mStartPos;
  Vector3 pos;
  Vector2 tPos;

  public float kLen; // длина пути переключения капсул от плавного к дискретному режиму 
  /// <summary>
  /// Scales the release momentum into xVelocity, which then seeds SmoothDamp.
  /// </summary>
  public float kVel;
  public float CameraZDist;

  public float maxSpeed = 20f;

  public float MaxSmoothLengthForSingleSwipe;
  IEnumerator Start()
  {
    if (this.clickEdgeToSwitch && !this.allowInput)
    {
      Debug.LogWarning("You have enabled clickEdgeToSwitch, but it will not work because allowInput is disabled!", this);
    }
    yield return new WaitForSeconds(0.2f);
    if (!this.skipAutoSetup)
    {
      Setup();
    }
  }

  /// <summary>
  /// Resets the position to startValue. An all-zero left edge rect counts as unset, so both edge
  /// rects are derived as halves of mouseRect. A zero matrix becomes identity. ScreenToWorldPoint
  /// gets depth 20 for perspective cameras and 0 for orthographic ones.
  /// </summary>
  public void Setup()
  {
    partFactor = 1 / partWidth;
    smoothValue = startValue;
    currentValue = startValue;
    if (mouseRect != new Rect(0, 0, 0, 0))
    {
      SetMouseRect(mouseRect);
    }
    if (this.leftEdgeRectForClickSwitch == new Rect(0, 0, 0, 0))
    {
      CalculateEdgeRectsFromMouseRect();
    }
    if (matrix == Matrix4x4.zero)
    {
      matrix = Matrix4x4.identity.inverse;
    }

    if (Camera.main.orthographic)
      CameraZDist = 0;
    else
      CameraZDist = 20;

  }

  public void SetMouseRect(Rect myRect)
  {
    this.mouseRect = myRect;
  }
  public void CalculateEdgeRectsFromMouseRect()
  {
    CalculateEdgeRectsFromMouseRect(this.mouseRect);
  }
  public void CalculateEdgeRectsFromMouseRect(Rect myRect)
  {
    this.leftEdgeRectForClickSwitch.x = myRect.x;
    this.leftEdgeRectForClickSwitch.y = myRect.y;
    this.leftEdgeRectForClickSwitch.width = myRect.width * 0.5f;
    this.leftEdgeRectForClickSwitch.height = myRect.height;

    this.rightEdgeRectForClickSwitch.x = myRect.x + myRect.width * 0.5f;
    this.rightEdgeRectForClickSwitch.y = myRect.y;
    this.rightEdgeRectForClickSwitch.width = myRect.width * 0.5f;
    this.rightEdgeRectForClickSwitch.height = myRect.height;

  }

  public void SetEdgeRects(Rect leftRect, Rect rightRect)
  {
    this.leftEdgeRectForClickSwitch = leftRect;
    this.rightEdgeRectForClickSwitch = rightRect;
  }


  float GetAvgValue(float[] arr)
  {
    float t = 0;
    for (int i = 0; i < arr.Length; i++)
    {
      t += arr[i];
    }
    return t / arr.Length;
  }
  void FillArrayWithValue(float[] arr, float val)
  {
    for (int i = 0; i < arr.Length; i++)
    {
      arr[i] = val;
    }
  }

  void Update()
  {
    if (!this.controlEnabled)
      return;

    partFactor = 1 / partWidth;

    this.touched = false;

    if (allowInput && (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0)))
    {
      // The screen y is flipped so the origin is top-left, matching Rects measured from the top.
      pos = new Vector3(Input.mousePosition[0], Screen.height - Input.mousePosition[1], CameraZDist);
      var invMatr = this.matrix.inverse;
      Vector3 matrixMousePos = invMatr.MultiplyPoint3x4(pos);
      if (Input.GetMouseButtonDown(0))
      {
        if (this.mouseRect.Contains(matrixMousePos))
        {
          mouseStartArea = 1;
        }
      }
      tPos = Camera.main.ScreenToWorldPoint(matrixMousePos);

      if (mouseStartArea == 1)
      {
        this.touched = true;
        if (Input.GetMouseButtonDown(0))
        {
          mStartPos = this.tPos;
          // Chosen so smoothValue is unchanged at the press. For example, with smoothValue 2,
          // partWidth 4 and x 8, smoothStartPos is 2 + 2 = 4. Dragging to x 4 then gives 4 - 1 =
          // 3, one page further.
          smoothStartPos = smoothValue + tPos.x * partFactor;
          // Filling the history with the start value gives zero momentum until real movement is
          // recorded.
          FillArrayWithValue(prevSmoothValue, smoothValue);
        }

        smoothValue = smoothStartPos - this.tPos.x * partFactor;

        // Overscroll is limited to 0.12 page beyond either end.
        if (smoothValue < -0.12f)
        {
          smoothValue = -0.12f;
        }
        else if (smoothValue > this.maxValue + 0.12f)
        {
          smoothValue = this.maxValue + 0.12f;
        }

        if (Input.GetMouseButtonUp(0))
        {
          // A release within 0.1 world units of the press counts as a tap.
          if ((tPos - mStartPos).magnitude < 0.1f)
          {
            // Edge taps switch only when the view has settled within 0.2 page of currentValue.
            if (this.clickEdgeToSwitch && Mathf.Abs(this.currentValue - this.smoothValue) < 0.2f)
            {
              if (this.leftEdgeRectForClickSwitch.Contains(matrixMousePos))
              {
                this.currentValue--;
              }
              else if (this.rightEdgeRectForClickSwitch.Contains(matrixMousePos))
              {
                this.currentValue++;
              }
            }

            if (this.currentValue > this.maxValue)
            {
              this.currentValue = this.maxValue;
            }
            if (this.currentValue < 0)
            {
              this.currentValue = 0;
            }


          }
          else if ((currentValue - (smoothValue + (smoothValue - GetAvgValue(this.prevSmoothValue)))) > smoothDragOffset
            || (currentValue - (smoothValue + (smoothValue - GetAvgValue(this.prevSmoothValue)))) < -smoothDragOffset)
          {
            // Momentum is smoothValue minus the history average. This branch runs only when
            // smoothValue plus that momentum lies more than smoothDragOffset from currentValue, so
            // small drags snap back. Example: smoothValue 1.3, average 1.1 and kLen 2 give 1.3 +
            // 0.4 = 1.7, which rounds to page 2.
            this.currentValue = (int)Mathf.Round(smoothValue + kLen * (smoothValue - GetAvgValue(this.prevSmoothValue)));
            this.xVelocity = kVel * (smoothValue - GetAvgValue(this.prevSmoothValue));

            if (this.currentValue > this.maxValue)
            {
              this.currentValue = this.maxValue;
            }
            else if (this.currentValue < 0)
            {
              this.currentValue = 0;
            }
          }
          // Clearing the flag ends the drag, but the history below is still updated on this
          // release frame.
          mouseStartArea = 0;
        }
        // The history moves one slot per dragged frame, so its length sets how many frames the
        // momentum averages over.
        for (int i = prevSmoothValue.Length - 1; i > 0; i--)
        {
          prevSmoothValue[i] = prevSmoothValue[i - 1];
        }
        prevSmoothValue[0] = smoothValue;
      }


    }


    if (!touched)
    {
      // Elapsed real time since the last Update is used, so easing ignores Time.timeScale.
      smoothValue = Mathf.SmoothDamp(smoothValue, currentValue, ref xVelocity, 0.3f, maxSpeed, Time.realtimeSinceStartup - realtimeStamp);
    }

    realtimeStamp = Time.realtimeSinceStartup;
  }
}
