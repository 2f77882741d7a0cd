// Stand-in for the Virtual Controls Suite's VCAnalogJoystickBase and VCTouchWrapper (plain, headless): the fields and hooks a joystick subclass uses, driven by the mouse pointer.
using System.Collections.Generic;
using UnityEngine;

/// <summary>A touch as the joystick sees it: here the mouse pointer, active while its button is held.</summary>
public class VCTouchWrapper
{
    public bool Active;
    public Vector2 position;
}

/// <summary>
/// An analog joystick made of a base part and a moving part. At Start it takes the main camera as its collider
/// camera (unless one is set), then calls InitOriginValues and SetVisible(true, true); when the pointer goes down
/// on it (Colliding), it calls ProcessTouch. The subclass does the rest.
/// </summary>
public abstract class VCAnalogJoystickBase : MonoBehaviour
{
    public GameObject movingPart;
    public GameObject basePart;
    public bool hideMovingPart;
    public bool measureDeltaRelativeToCenter;
    public bool positionAtTouchLocation;

    protected Camera _colliderCamera;
    protected Vector3 _touchOrigin;
    protected Vector3 _touchOriginScreen;
    protected Vector3 _movingPartOrigin;
    protected bool _visible;
    protected bool _movingPartVisible;
    /// <summary>The renderers SetVisible toggles, filled by the subclass (a list of its renderer type).</summary>
    protected List<SpriteRenderer> _visibleBehaviourComponents;

    private readonly VCTouchWrapper pointer = new VCTouchWrapper();

    protected virtual void Start()
    {
        if (_colliderCamera == null) _colliderCamera = Camera.main;
        InitOriginValues();
        SetVisible(true, true);
    }

    protected virtual void Update()
    {
        pointer.Active = Input.GetMouseButton(0);
        pointer.position = Input.mousePosition;
        if (Input.GetMouseButtonDown(0) && Colliding(pointer)) ProcessTouch(pointer);
    }

    protected virtual void InitOriginValues() { }

    protected virtual void SetVisible(bool visible, bool forceUpdate)
    {
        _visible = visible;
        _movingPartVisible = visible && !hideMovingPart;
    }

    protected virtual bool Colliding(VCTouchWrapper tw)
    {
        return tw.Active && AABBContains(tw.position);
    }

    protected virtual void ProcessTouch(VCTouchWrapper tw) { }

    /// <summary>
    /// Whether the screen point lies in the base part's box on screen: a square of the base part's world scale
    /// around its position, seen through the collider camera.
    /// </summary>
    protected bool AABBContains(Vector2 pos)
    {
        if (basePart == null || _colliderCamera == null) return false;
        var t = basePart.transform;
        var half = new Vector3(t.lossyScale.x / 2f, t.lossyScale.y / 2f, 0f);
        Vector2 a = _colliderCamera.WorldToScreenPoint(t.position - half);
        Vector2 b = _colliderCamera.WorldToScreenPoint(t.position + half);
        return pos.x >= Mathf.Min(a.x, b.x) && pos.x <= Mathf.Max(a.x, b.x) && pos.y >= Mathf.Min(a.y, b.y) && pos.y <= Mathf.Max(a.y, b.y);
    }
}
