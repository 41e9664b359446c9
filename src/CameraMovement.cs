/*
 * Moves an orthographic camera over a 2D map using touch input: a two-finger pinch zooms, a
 * one-finger drag pans, and PanTo starts a glide toward a point. Update runs each frame in a fixed
 * order. While a glide is in progress, all touch input is skipped. Otherwise it applies the pinch,
 * derives the pan speed from the zoom level, and then applies the drag. Every move ends in
 * ConstrainCenter, which keeps the visible area inside the bounds set by UpdateBounds. Listeners
 * on the static OnCameraMove event are notified of zooms and drags made by the user.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CameraMovement : MonoBehaviour
{
    /// <summary>
    /// When true, Update returns at once, so gliding, zooming, panning and clamping all stop.
    /// </summary>
    public bool pause;

    /// <summary>
    /// Update recomputes this on every input frame from the orthographic size, so a value set from
    /// outside only lasts until then. The glide toward a PanTo target also multiplies by it.
    /// </summary>
    public float cameraPanSpeed;
    public float perspectiveZoomSpeed = 0.5f;
    public float orthoZoomSpeed = 0.5f;
    public float mouseZoomSpeed = 20f;
    private float cameraPanSpeedMin = 0.1f;
    private float cameraPanSpeedMax = 1.0f;
    /// <summary>
    /// These are the limits for orthographicSize during a pinch. zoomMax is also the divisor that
    /// maps the current size to a pan speed.
    /// </summary>
    public float zoomMin = 100;
    public float zoomMax = 700;

    public GameObject background;
    private Vector2 backgroundMin = new Vector2(-256.0f, -256.0f); // Values from the middle of the first build tile
    private Vector2 backgroundMax = new Vector2(2304.0f, 2304.0f); // Values from the middle of the last build tile

    public delegate void StartCameraMoveDelegate();

    /// <summary>
    /// Raised by a pinch whose distance change exceeds 0.1 or by a drag whose movement exceeds 0.1.
    /// It is never raised while gliding toward a PanTo target.
    /// </summary>
    public static event StartCameraMoveDelegate OnCameraMove;

    /// <summary>
    /// False while a PanTo glide is in progress, and Update skips all touch input until it turns
    /// true again.
    /// </summary>
    public bool _targetReached = true;
    Vector2 _target = new Vector2(0, 0);

    public Text debugMaxCamSpeedLabel, debugMinCamSpeedLabel, debugCamSpeedLabel;

    void Start() {

    }

    /// <summary>
    /// Only the x and y extents are kept; z is ignored.
    /// </summary>
    public void UpdateBounds(Bounds newBounds)
    {
        backgroundMin = new Vector2(newBounds.min.x, newBounds.min.y);
        backgroundMax = new Vector2(newBounds.max.x, newBounds.max.y);
    }

    Vector3 GetCamBoundsMin()
    {
        // A viewport depth of -position.z is the camera's distance to the z = 0 plane when the
        // camera sits at negative z.
        Vector3 camLL = new Vector3(0, 0, -transform.position.z);
        Vector3 worldLL = GetComponent<Camera>().ViewportToWorldPoint(camLL);
        return worldLL;
    }

    Vector3 GetCamBoundsMax()
    {
        Vector3 camUR = new Vector3(1, 1, -transform.position.z);
        Vector3 worldUR = GetComponent<Camera>().ViewportToWorldPoint(camUR);
        return worldUR;
    }

    /// <summary>
    /// Returns half the visible width and height in world units. With orthographicSize 350 on a
    /// 16:9 screen this is about (622, 350, 0).
    /// </summary>
    Vector3 GetCamOffsetFromCenter()
    {
        Vector3 camLL = new Vector3(0, 0, -transform.position.z);
        Vector3 camCenter = new Vector3(0.5f, 0.5f, -transform.position.z);
        Vector3 worldLL = GetComponent<Camera>().ViewportToWorldPoint(camLL);
        Vector3 worldCenter = GetComponent<Camera>().ViewportToWorldPoint(camCenter);
        return (worldCenter - worldLL);
    }
    
    /// <summary>
    /// Raycasts against every UI raycaster at Input.mousePosition, not at a touch position, and
    /// counts any hit at all.
    /// </summary>
    bool IsPointerOverUIObject()
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current);
        eventDataCurrentPosition.position = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        return results.Count > 0;
    }

    void Update()
    {
        if (pause)
            return;

        Vector3 cameraMovement = new Vector3(0.0f, 0.0f, 0.0f);

        if (!_targetReached)
        {
            Vector2 diff = _target - new Vector2(transform.position.x, transform.position.y);
            // Gliding stops once within 1 unit of the target, so the camera never settles
            // exactly on it.
            if (diff.magnitude < 1.0f)
            {
                _targetReached = true;
            }
            else
            {
                // Speed is proportional to the remaining distance, so the glide slows as it closes
                // in. With 100 units left, a speed of 0.5 and a 0.02 s frame, it moves 1 unit.
                Vector2 vel = diff * cameraPanSpeed * Time.deltaTime;
                transform.position += new Vector3(vel.x, vel.y, 0.0f);
            }
            ConstrainCenter();
            return;
        }
        
        // Zooming (two finger pinch, dragging apart or together)
        if (Input.touchCount == 2)
        {
            // Only touch 0's phase is checked, so a pinch in which only the second finger moves
            // does nothing.
            if (Input.GetTouch(0).phase == TouchPhase.Moved && !IsPointerOverUIObject())
            {
                // Store both touches.
                Touch touchZero = Input.GetTouch(0);
                Touch touchOne = Input.GetTouch(1);

                // Find the position in the previous frame of each touch.
                Vector2 touchZeroPrevPos = touchZero.position - touchZero.deltaPosition;
                Vector2 touchOnePrevPos = touchOne.position - touchOne.deltaPosition;

                // Find the magnitude of the vector (the distance) between the touches in each frame.
                float prevTouchDeltaMag = (touchZeroPrevPos - touchOnePrevPos).magnitude;
                float touchDeltaMag = (touchZero.position - touchOne.position).magnitude;

                // Find the difference in the distances between each frame.
                float deltaMagnitudeDiff = prevTouchDeltaMag - touchDeltaMag;
                float zoom = GetComponent<Camera>().orthographicSize;
                zoom += deltaMagnitudeDiff;
                GetComponent<Camera>().orthographicSize = Mathf.Clamp(zoom, zoomMin, zoomMax);

                if (null != OnCameraMove && Mathf.Abs(deltaMagnitudeDiff) > 0.1f)
                    OnCameraMove();
            }
        }

        // Mathf.Lerp clamps its factor to 0..1. At size 350 with zoomMax 700 the factor is 0.5,
        // giving a speed of 0.55 with the default limits, so zoomed-out views pan faster.
        cameraPanSpeed = Mathf.Lerp(cameraPanSpeedMin, cameraPanSpeedMax, GetComponent<Camera>().orthographicSize / zoomMax);
        debugCamSpeedLabel.text = cameraPanSpeed.ToString();

        // One finger drag to pan.
        if (Input.touchCount == 1)
        {
            if (Input.GetTouch(0).phase == TouchPhase.Moved && !IsPointerOverUIObject())
            {
                // Rescales the touch's own delta to this frame's duration. A touch deltaTime of
                // zero gives NaN or infinity, which falls back to 1.
                float dt = Time.deltaTime / Input.touches[0].deltaTime;
                if (float.IsNaN(dt) || float.IsInfinity(dt))
                    dt = 1.0f;

                float xDelta = Input.touches[0].deltaPosition.x * dt;
                float yDelta = Input.touches[0].deltaPosition.y * dt;
                
                float x = cameraPanSpeed * xDelta;
                float y = cameraPanSpeed * yDelta;
                // Negated so the map follows the finger: dragging right moves the camera left.
                cameraMovement.x = -x;
                cameraMovement.y = -y;
                cameraMovement.z = 0.0f;

                if (null != OnCameraMove && cameraMovement.magnitude > 0.1f)
                    OnCameraMove();
            }
        }

        // Translate uses the camera's local axes by default.
        transform.Translate(cameraMovement);
        ConstrainCenter();
    }

    /// <summary>
    /// Clamps the centre between min + half-extent and max - half-extent on each axis, so the
    /// view's edges stay inside the bounds. It runs after every drag, pinch and glide step.
    /// </summary>
    void ConstrainCenter()
    {
        // Keep the center of the camera location within the background sprite bounds
        Vector3 centerOffset = GetCamOffsetFromCenter();
        Vector3 newPos = transform.position;
        newPos.x = Mathf.Clamp(newPos.x, backgroundMin.x + centerOffset.x, backgroundMax.x - centerOffset.x);
        newPos.y = Mathf.Clamp(newPos.y, backgroundMin.y + centerOffset.y, backgroundMax.y - centerOffset.y);
        transform.position = newPos;
    }

    void handleScroll() {
        Vector3 touchDeltaPosition = new Vector3(Input.touches[0].deltaPosition.x, 0, Input.touches[0].deltaPosition.y);
        transform.position -= 2.5f * touchDeltaPosition * Input.touches[0].deltaTime;
    }

    public void PanTo(Vector3 pos)
    {
        // Only x and y are used; the camera's z is kept. The target is held within the bounds
        // that ConstrainCenter keeps the centre in, so a glide toward the edge still ends.
        Vector3 centerOffset = GetCamOffsetFromCenter();
        _target = new Vector2(Mathf.Clamp(pos.x, backgroundMin.x + centerOffset.x, backgroundMax.x - centerOffset.x),
            Mathf.Clamp(pos.y, backgroundMin.y + centerOffset.y, backgroundMax.y - centerOffset.y));
        // From the next Update the camera glides toward _target and ignores touch until it is
        // within 1 unit.
        _targetReached = false;
    }

    public void DebugUpdateCameraPanSpeed(float val) {
        cameraPanSpeed = val;
    }

    public void DebugUpdateMaxCameraPanSpeed(float val) {
        // Changes the upper end of the zoom-to-speed mapping, taking effect on the next input
        // frame.
        cameraPanSpeedMax = val;
        debugMaxCamSpeedLabel.text = cameraPanSpeedMax.ToString();
    }

    public void DebugUpdateMinCameraPanSpeed(float val) {
        cameraPanSpeedMin = val;
        debugMinCamSpeedLabel.text = cameraPanSpeedMin.ToString();
    }
}
