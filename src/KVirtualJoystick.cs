using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using WyrmTale;

public class KVirtualJoystick : MonoBehaviour
{

	/// <summary>
	/// If this is true, the joystick becomes translucent
	/// when not dragged
	/// </summary>
	public bool VisibleWhenNotActive = true;

	/// <summary>
	/// If this is true, the joystick will be placed where ever the mouse is
	/// </summary>
	public bool PositionAtTouchLocation;

	/// <summary>
	/// If this is true, the joystick will be engaged by clicking anywhere
	/// on the screen, and it'll be responsive even if you don't drag the joystick handle.
	/// The joystick will follow the mouse movements.
	/// </summary>
	public bool AnyTouchActivatesControl;

	[SerializeField]
	private float sizeHandleDrag = 1.1f;


	[SerializeField]
	private float powerDragScreen = 0.1f;

	private Image backgroundJoystick;
	private Image joystickHandle;
	private Vector3 inputVector;
	private bool dragging = false;
	private Vector3 downMousePosition;
	private Vector3 deltaPosition;

	/// <summary>
	/// The name of the joystick ("Joystick" by default) that KPels can match up against. 
	/// </summary>
	public string Name;

	private void Awake()
	{
		// Expects child 0 to be the background Image, with the handle Image as that child's first
		// child.
		backgroundJoystick = transform.GetChild(0).GetComponent<Image>();
		joystickHandle = transform.GetChild(0).GetChild(0).GetComponent<Image>();

		// The handle events are wired only if this flag is false at Awake; changing it later does
		// not rewire them.
		if (!AnyTouchActivatesControl)
		{
			KVirtualJoystickHandle handle = joystickHandle.gameObject.AddComponent<KVirtualJoystickHandle>();

			handle.OnDragEvent += Handle_OnDragEvent;
			handle.OnPointerDownEvent += Handle_OnPointerDownEvent;
			handle.OnPointerUpEvent += Handle_OnPointerUpEvent;
		}
	}

	private void Update()
	{
		if (!VisibleWhenNotActive)
		{
			if (dragging)
			{
				backgroundJoystick.color = new Color(backgroundJoystick.color.r, backgroundJoystick.color.g, backgroundJoystick.color.b, 1f);
			}
			else
			{
				// Alpha 0 hides the background completely while idle. This applies only when
				// VisibleWhenNotActive is false.
				backgroundJoystick.color = new Color(backgroundJoystick.color.r, backgroundJoystick.color.g, backgroundJoystick.color.b, 0f);
			}
		}

		if (AnyTouchActivatesControl)
		{
			if (Input.GetMouseButtonDown(0))
			{
				downMousePosition = Input.mousePosition;
			}
			if (Input.GetMouseButton(0))
			{
				// The offset from the press point is scaled by powerDragScreen. For example, 50 px
				// to the right gives 5, which is then clamped to (1,0,0).
				deltaPosition = (Input.mousePosition - downMousePosition) * powerDragScreen;
				// Screen y is stored in z, because AxisY reads z.
				HandleDragPosition(new Vector3(deltaPosition.x, 0, deltaPosition.y));
			}
			if (Input.GetMouseButtonUp(0))
			{
				HandleUp();
			}
		}

		if (Input.GetMouseButtonDown(0) && PositionAtTouchLocation)
		{
			// Requires a RectTransform and a Canvas on this same GameObject.
			RectTransformUtility.ScreenPointToWorldPointInRectangle(this.GetComponent<RectTransform>(), Input.mousePosition, this.GetComponent<Canvas>().worldCamera, out Vector3 pos);
			transform.position = new Vector3(pos.x, pos.y, 0);

			if (!AnyTouchActivatesControl)
				StartCoroutine(MoveDragWaiter());
		}
	}

	/// <summary>
	/// Sends drag events to the handle each frame until release, then a pointer-up, so the press
	/// that moved the joystick also drives it.
	/// </summary>
	IEnumerator MoveDragWaiter()
	{
		PointerEventData Pointer = new PointerEventData(EventSystem.current);
		while (!Input.GetMouseButtonUp(0))
		{
			Pointer.button = PointerEventData.InputButton.Left;
			Pointer.position = Input.mousePosition;
			Pointer.pressPosition = Input.mousePosition;

			ExecuteEvents.Execute(transform.GetChild(0).GetChild(0).gameObject, Pointer, ExecuteEvents.dragHandler);

			yield return null;
		}
		Pointer.position = Input.mousePosition;
		Pointer.pressPosition = Input.mousePosition;
		ExecuteEvents.Execute(transform.GetChild(0).GetChild(0).gameObject, Pointer, ExecuteEvents.pointerUpHandler);
	}

	/// Releases the control and removes it from the scene
	public void Release()
	{
		Destroy(transform.gameObject);
	}


	/// <summary>
	/// Set the color of the joystick. Be sure to set an alpha if you enabled VisibleWhenNotActive!
	/// </summary>
	/// <param name="color">Color.</param>
	public void SetColor(Color color)
	{
		backgroundJoystick.color = color;
		joystickHandle.color = color;
	}

	private void HandleDragPosition(Vector3 inputVector)
	{
		dragging = true;

		// Clamps to unit length: (3,0,4) becomes (0.6,0,0.8). Shorter vectors are kept as they
		// are.
		this.inputVector = (inputVector.magnitude >= 1f ? inputVector.normalized : inputVector);

		// The handle travels at most a third of the background size. With a 300-wide background,
		// that is ±100.
		joystickHandle.rectTransform.anchoredPosition = new Vector3(
			this.inputVector.x * (backgroundJoystick.rectTransform.sizeDelta.x / 3),
			this.inputVector.z * (backgroundJoystick.rectTransform.sizeDelta.y / 3));

		joystickHandle.transform.localScale = Vector3.one * sizeHandleDrag;
	}

	private void HandleDrag(PointerEventData eventData)
	{
		Vector2 inputPos;
		if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
			backgroundJoystick.rectTransform,
			eventData.position,
			this.GetComponent<Canvas>().worldCamera,
			out inputPos))
		{
			// Turns the local point into a fraction of the background size: 150 inside a 300-wide
			// background gives 0.5.
			inputPos.x /= backgroundJoystick.rectTransform.sizeDelta.x;
			inputPos.y /= backgroundJoystick.rectTransform.sizeDelta.y;

			inputVector = new Vector3(inputPos.x, 0, inputPos.y);

			HandleDragPosition(inputVector);
		}
	}

	private void HandleUp()
	{
		dragging = false;

		inputVector = Vector3.zero;

		joystickHandle.rectTransform.anchoredPosition = Vector3.zero;

		joystickHandle.transform.localScale = Vector3.one;
	}

	private void Handle_OnPointerUpEvent(PointerEventData eventData)
	{
		HandleUp();
	}

	private void Handle_OnPointerDownEvent(PointerEventData eventData)
	{
		HandleDrag(eventData);
	}

	private void Handle_OnDragEvent(PointerEventData eventData)
	{
		HandleDrag(eventData);
	}

	public float AxisX
	{
		get { return inputVector.x; }
	}

	public float AxisY
	{
		get { return inputVector.z; }
	}

	public float MagnitudeSqr
	{
		get { return (AxisX * AxisX) + (AxisY * AxisY); }
	}

	public float AngleRadians
	{
		get { return Mathf.Atan2(AxisY, AxisX); }
	}

	public float AngleDegrees
	{
		// 0 degrees points right and 90 points up. At rest, Atan2(0,0) gives 0.
		get { return Mathf.Rad2Deg * Mathf.Atan2(AxisY, AxisX); }
	}

	public bool Dragging
	{
		get { return dragging; }
	}
}
