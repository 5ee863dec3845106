/*
 * Pans the camera toward where the mouse points on screen and zooms with the bracket keys; End
 * toggles whether the pan is applied. Update eases yaw and pitch targets taken from xMouse and
 * yMouse, which map the pointer to -1..1 across the screen.
 */
using UnityEngine;

public class MouseLookCam : MonoBehaviour 
{
	public bool mouseLook = false;
	[Range(0.0f, 20.0f)]
	public float mouseSpeed = 20f;
	public float horizontalMaxAngle = 110f;
	public float verticalMaxAngle = 40f;

	private Vector3 rotation;
	private Vector3 startRotation;
	private Camera camera;

	// Use this for initialization
	void Start () 
	{
		camera = GetComponent<Camera>();
		startRotation = transform.localRotation.eulerAngles;
	}

	// Update is called once per frame
	void Update () {
		
		
		// Lerp with t = deltaTime * mouseSpeed eases toward the target: with the pointer at the
		// right edge the target is 110, and at 60 fps with speed 20 each frame covers a third of
		// the remaining gap.
		rotation.y = Mathf.Clamp(Mathf.Lerp(rotation.y, xMouse() * horizontalMaxAngle, Time.deltaTime * mouseSpeed), -horizontalMaxAngle, horizontalMaxAngle);
		// Pitch is negated so that raising the pointer tilts the camera up.
		rotation.x = Mathf.Clamp(Mathf.Lerp(rotation.x, -yMouse() * verticalMaxAngle, Time.deltaTime * mouseSpeed), -verticalMaxAngle, verticalMaxAngle);

		if(Input.GetKey(KeyCode.LeftBracket))
		{
			if(camera.fieldOfView <= 125f)
			{
				camera.fieldOfView += 0.25f;
				// Panning gets faster as the view widens and slower as it narrows, never going
				// below 0.1.
				mouseSpeed += 0.1f;
			}
		}
		else if(Input.GetKey(KeyCode.RightBracket))
		{
			if(camera.fieldOfView > 2f)
			{
				camera.fieldOfView -= 0.25f;
				if((mouseSpeed - 0.1f) <= 0f)
				{
					mouseSpeed = 0.1f;
				}
				else
				{
					mouseSpeed -= 0.1f;
				}
			}
		}

		if(Input.GetKeyDown(KeyCode.End))
		{
			mouseLook = !mouseLook;
		}
		// The angles keep updating while look is off, so switching it on jumps straight to the
		// eased pointer position.
		if(mouseLook)
		{
			transform.localRotation = Quaternion.Euler(rotation);
		}
	}

	private float xMouse()
	{
		float xPos = Input.mousePosition.x;
		float adjX = xPos / Screen.width;
		if(adjX < 0.5f)
		{
			// For example, x 480 on a 1920-wide screen gives 0.25 and returns -0.5.
			return -(0.5f - adjX) * 2f;
		}
		else
		{
			return (adjX - 0.5f) * 2f;
		}
	}
	private float yMouse()
	{
		float yPos = Input.mousePosition.y;
		float adjY = yPos / Screen.height;
		if(adjY < 0.5f)
		{
			return -(0.5f - adjY) * 2f;
		}
		else
		{
			return (adjY - 0.5f) * 2f;
		}
	}
}
