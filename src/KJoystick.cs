/*
 * Specializes an on-screen analog joystick. It accepts only active touches inside its bounding
 * box, records where a drag starts, can move the whole stick under the finger, and shows or hides
 * it by toggling sprite renderers. When origins are first initialised it saves the local positions
 * of the moving and base parts, so ResetOriginValues can later put both back and recompute the
 * touch origins. Retain and Release count users, and when the count drops to zero or below the
 * joystick is removed from the environment manager and destroyed.
 */
using System.Collections.Generic;
using UnityEngine;

public class KJoystick : VCAnalogJoystickBase {
  private const string LEFT_JOYSTICK = "Left Joystick (WASD)";
  private const string RIGHT_JOYSTICK = "Right Joystick (Arrows)";

  private Vector3 _initialMovingPartOrigin;
  private Vector3 _initialBasePartOrigin;

  /// <summary>
  /// Counts outstanding Retain calls and starts at zero, so a Release with no earlier Retain
  /// destroys the joystick at once.
  /// </summary>
  private int refCount;
  public Vector3 InitialMovingPartOrigin {
    get {
      return _initialMovingPartOrigin;
    }
  }

  public Vector3 InitialBasePartOrigin {
    get {
      return _initialBasePartOrigin;
    }
  }

  protected override bool Colliding(VCTouchWrapper tw)
  {
    if (!tw.Active)
    {
      return false;
    }
    return AABBContains(tw.position);
  }

  protected override void ProcessTouch(VCTouchWrapper tw)
  {
    // Measuring relative to center takes the moving part's current position as the drag origin,
    // not the touch point.
    if (measureDeltaRelativeToCenter)
    {
      _touchOrigin = movingPart.transform.position;
      _touchOriginScreen = _colliderCamera.WorldToScreenPoint(movingPart.transform.position);
    }
    else
    {
      _touchOrigin = _colliderCamera.ScreenToWorldPoint(tw.position);
      _touchOriginScreen.x = tw.position.x;
      _touchOriginScreen.y = tw.position.y;
    }
    if (positionAtTouchLocation)
    {
      // Saves the moving part's local z so _movingPartOrigin keeps its depth after the world-space
      // move below.
      float z = movingPart.transform.localPosition.z;
      Vector3 touchPosition = _touchOrigin;
      // Each part keeps its own world z, and only x and y follow the touch.
      touchPosition.z = basePart.transform.position.z;
      basePart.transform.position = touchPosition;
      touchPosition.z = movingPart.transform.position.z;
      movingPart.transform.position = touchPosition;
      _movingPartOrigin.Set(movingPart.transform.localPosition.x, movingPart.transform.localPosition.y, z);
    }
  }

  protected override void SetVisible(bool visible, bool forceUpdate)
  {
    if (!forceUpdate && _visible == visible)
    {
      return;
    }
    if (_visibleBehaviourComponents == null)
    {
      // Renderers are collected from basePart's children on the first call and then reused from
      // this cached list.
      _visibleBehaviourComponents = new List<SpriteRenderer>(basePart.GetComponentsInChildren<SpriteRenderer>());
    }
    foreach (SpriteRenderer current in _visibleBehaviourComponents)
    {
      current.enabled = visible;
    }
    // hideMovingPart can keep the moving part hidden even while the joystick is visible.
    _movingPartVisible = (visible && !hideMovingPart);
    _visible = visible;
  }

  protected override void InitOriginValues()
  {
    _initialMovingPartOrigin = movingPart.transform.localPosition;
    _initialBasePartOrigin = basePart.transform.localPosition;
    _touchOrigin = _colliderCamera.WorldToViewportPoint(movingPart.transform.position);
    _touchOriginScreen = _colliderCamera.WorldToScreenPoint(movingPart.transform.position);
    _movingPartOrigin = movingPart.transform.localPosition;
  }

  public void ResetOriginValues() {
    // On an inactive object this does nothing, so positions and origins stay as they were.
    if (gameObject.activeSelf) {
        movingPart.transform.localPosition = _initialMovingPartOrigin;
        basePart.transform.localPosition = _initialBasePartOrigin;
        _touchOrigin = _colliderCamera.WorldToViewportPoint(movingPart.transform.position);
        _touchOriginScreen = _colliderCamera.WorldToScreenPoint(movingPart.transform.position);
        _movingPartOrigin = movingPart.transform.localPosition;
    }
  }

  public void Retain() {
    refCount++;
  }

  public void Release() {
    refCount--;

    if (refCount <= 0) {
      KObject kObject = gameObject.GetComponent<KObject>();
      KBaseEnviromentManager.GetInstance().RemoveObject(kObject, false);
      // Removing the right joystick moves every KButton under UIObjects, inactive ones included,
      // down 0.6 local units, so a button at y 1.0 ends at 0.4.
      if (gameObject.name.Equals(RIGHT_JOYSTICK) ) {
        KButton[] myButtons = KBaseEnviromentManager.GetInstance().UIObjects.transform.GetComponentsInChildren<KButton>(true);
        foreach (KButton myButton in myButtons) {
          Vector3 pos = myButton.transform.localPosition;
          pos.y -= 0.6f;
          myButton.transform.localPosition = pos;
        }
      }
      DestroyImmediate(this.gameObject);
    }
  }

  public void UpdateColor(Color c) {
    
    // Leaves colors unchanged when movingPart is missing, and each part is tinted only if it has a
    // SpriteRenderer.
    if (movingPart == null) return;

    SpriteRenderer mSp = movingPart.GetComponent<SpriteRenderer>();
    if (mSp != null) mSp.color = c;

    SpriteRenderer bSp = basePart.GetComponent<SpriteRenderer>();
    if (bSp != null) bSp.color = c;
  }

}
