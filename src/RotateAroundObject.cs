using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Diagnostics;
using Opencoding.Console;
using System;

using Debug = UnityEngine.Debug;
/// <summary>
/// This auto rotat mainly monitors if the user is touching and when, tells the touch how to respond based on the mode the game is in.
/// It also controls the camera and audio lisnter.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
public class RotateAroundObject : MonoBehaviour
{
    #region Constants
    const float QUADTRADIC_CONSTANT_CAMERA_SPEED_A = -0.719847f;
    const float QUADTRADIC_CONSTANT_CAMERA_SPEED_B = 13.5295f;
    const float QUADTRADIC_CONSTANT_CAMERA_SPEED_C = -12.6797f;
    #endregion

    #region Public Varibles
    //The camera that this script should modify
    public Camera targetCamera;

    //The camera that renders the HUD
    public Camera uiCamera;

    public Camera marketBlockCamera;

    public SU_SpaceSceneCamera spaceCamera;

    //The object that this script is orbiting around
    public CameraTarget orbitTarget;

    //Where the current drag of the globe started
    private Vector2 startDragPosition;

    public bool showMenu { get; set; }

    public FUD fud { get; set; }

    //Rotation speed in degrees per frame
    public float rotationSpeed;

    //Speed at which the camera centers on a selected region
    public float centerOnSpeed;
    public float orbitTargetChangeSpeed;

    //Distance to the target pivot
    public float distance;

    //Scroll wheel zoom sensitivity
    public float zoomSensitivity;

    //Magnitude of spinning effects as it comes to a halt
    public float inertiaStrength;

    //Max camera distance
    public float maxDistance;

    //Min camera distance
    public float minDistance;

    //Sensitivity to move for hold to see hud
    public float fudActivationSensitivity;

    //How long the user has held their finger, modify it to change the minimum tap time which will pull up the HUD
    private float touchHoldDuration;

    //If the territory has been selected already
    private bool longSelected;

    //If we are centering in on a territory
    private bool isCentering;

    //Ending point and beggining point for the camera to ratotate
    private Vector3 startCenteringPoint;
    private Vector3 targetCenteringPoint;

    //The quaternian object to store our rotation before it is converted back to world space
    private Quaternion targetRotation;

    //Whether or not we are auto roatting
    public bool isAutoRotating { get; set; }

    //If touches are ignored as a result of a forced roatation, the idea is this it prevents the user from turning off autorotation
    private bool rotationIgnoreTouch;

    //The speed which we are roatting
    private float autoRotateSpeed;

    //The script managing the rotation of the object when it is not being held, null if not present
    private IdleSpinning idleSpinning;

    public float rotationSpeedCorrection { get; set; }

    //The count of times the user has seen the FTUE, once it reaches 5 it will deactivate
    private int countFTUEShown = 0;

    private bool movedDuringPress;

    //Used to adjust rotation speeds when screen size changes
    private float smallScreenSize;

    //Private used for special camera rotation calculation
    //Where the user first touched
    Vector2 beginTouchPoint;

    //Stores the time our touch started to determine how long to keep spinning the globe
    private float startTouchTime;

    //How fast our touch is moving, use this with our starttime to calculate how long we should spin for
    private float totalTouchDelta;

    //Bools taht tell the touch if the touch is continoue
    private bool continousTouch;


    //Distance to return to after a temporary zoom
    private float preZoomDistance;

    //Where the target should be viewed from
    private Quaternion targetAngle;

    //Where the camera should be rotating to
    private Vector3 pointToRotateTo;
    Vector3 editorPointToRotateTo;
    private Vector3 averageUpVector;
    private float numberOfUpVectors;

    public LayerMask cameraTargetLayerMask;
    public LayerMask territoryLayerMask;

    private Vector3 positionPlaceholder;
    private Quaternion rotationPlaceholder;

    private bool ignoreInput;
    private bool ignoreMovementUpdates;

    //Where the user has previously rotated to, not that it has finished rotating yet.
    private Vector2 previousTouchPoint;

    //Rotation speed of camera during victory animation
    public float victoryCameraRotationSpeed;

    //Zoom speed of camera during victory animation
    public float victoryCameraZoomSpeed;

    //Switch for determining if the victory camera is currently active
    public bool victoryCameraEnabled;

    //Switch for determining if camera is zooming in or out
    private bool zoomingIn;

    //Flag to see if touch began in the continent
    private bool beganTouchOutsideCollider;
    #endregion

    private bool callingReturn;

    #region MonoBehaviour Methods

    void Awake()
    {
        //Object has to persist for the lifetime of the game or the camera will not rotate the globe
        DontDestroyOnLoad(gameObject);

        //Grab the script managing the spinning of the object when it is not being held by the user
        idleSpinning = GetComponent<IdleSpinning>();

        //Grab the smallest screen size 
        //(if it was a landscape and we used the width of the screen then the rotation would be drastically incorrect)
        smallScreenSize = Mathf.Min(Screen.width, Screen.height);

        spaceCamera = FindObjectOfType<SU_SpaceSceneCamera>();
    }

    // Use this for initialization
    void Start()
    {
        if (orbitTarget != null)
        {
            distance = orbitTarget.defaultDistance;
            transform.position = orbitTarget.transform.position;
            transform.parent = orbitTarget.transform;
            targetCamera.transform.localPosition = new Vector3(0, 0, distance);
        }

        if (PersistantData.instance.uiCamera != null)
        {
            uiCamera.gameObject.SetActive(false);
            uiCamera = PersistantData.instance.uiCamera;
        }
        else
        {
            PersistantData.instance.uiCamera = uiCamera;
            uiCamera.transform.SetParent(PersistantData.instance.transform);
        }

        if (PersistantData.instance.marketBlockCamera != null)
        {
            marketBlockCamera.gameObject.SetActive(false);
            marketBlockCamera = PersistantData.instance.marketBlockCamera;
        }
        else
        {
            PersistantData.instance.marketBlockCamera = marketBlockCamera;
            marketBlockCamera.transform.SetParent(PersistantData.instance.transform);
        }
    }

    // Update is called once per frame
    void Update()
    {
        //If the device is touched and we are not executing a return or ignoring inputs
        if (Input.touchCount == Constants.ONE_TOUCH
            && !DebugConsole.IsVisible && !ignoreInput)
        {
            //As long as the user has not opened the UI, rotate the globe
            if (!UIManager.instance.showingMenu)
            {
                // Touches over UI elements must not also spin the globe.
                if (!EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId))
                {
                    rotateCamera();
                }
            }

            //Used for the tutorial, skips to the next wind if tapped
            if (Input.touches[0].phase == TouchPhase.Began && BriefManager.instance != null && !ApplicationManager.instance.marketWindow.visible)
            {
                BriefManager.instance.skipMessage = true;
            }
        }
        //If the user is not touching the screen anymore, set the amound of friction applied to stop mid roatation (that makes you feel amazing)
        else
        {
            longSelected = false;

            // Only a globe that is still spinning after release can bring a new continent into
            // view, so highlighting is refreshed then.
            if (GetComponent<Rigidbody>().angularVelocity.magnitude > 0 && !ignoreInput)
            {
                highlightContinentIfInFocus();
            }

            totalTouchDelta = 0;

            pointToRotateTo = Vector3.zero;

            numberOfUpVectors = 0;
            averageUpVector = Vector3.zero;
        }

        float verticalRotation = transform.rotation.eulerAngles.x;
        // Tilt is kept between 285 (-75) and 75 degrees on the x axis. Values inside the gap snap
        // to whichever limit is nearer, and spin is cancelled so inertia cannot push past the
        // limit again.
        if (verticalRotation > 90.0f && verticalRotation < 285)
        {
            verticalRotation = 285.0f;
            GetComponent<Rigidbody>().angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);
            transform.eulerAngles = new Vector3(verticalRotation, transform.eulerAngles.y, 0.0f);
            pointToRotateTo = Vector3.zero;
        }
        else if (verticalRotation > 75 && verticalRotation < 90)
        {
            verticalRotation = 75.0f;
            GetComponent<Rigidbody>().angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);
            transform.eulerAngles = new Vector3(verticalRotation, transform.eulerAngles.y, 0.0f);
            pointToRotateTo = Vector3.zero;
        }

        // Z is forced to zero every frame so the globe never rolls. Only pitch and yaw survive.
        transform.eulerAngles = new Vector3(verticalRotation, transform.eulerAngles.y, 0.0f);


        //If the user is pinching with two fingers, check to see if they are zooming in or out
        if (Input.touchCount == Constants.TWO_TOUCHES && !UIManager.instance.showingMenu
            && !DebugConsole.IsVisible && !ignoreInput)
        {
            zoomCamera();

            if (isAutoRotating)
                isAutoRotating = false;
        }
        else
        {
            // Clearing the baseline means the next two-finger frame only records a start and does
            // not zoom.
            startPinchDelta = Vector2.zero;
        }

        if (ignoreMovementUpdates)
            return;

        // Moving more than 0.5 units from the orbit target means the target just changed. The rig
        // re-parents to the new target, clears the continent HUD, and glides there.
        if (orbitTarget != null && Vector3.Distance(transform.position, orbitTarget.transform.position) > 0.5f)
        {
            if (transform.parent != orbitTarget.transform)
            {
                transform.parent = orbitTarget.transform;
                UIManager.instance.hudAttributes.continentName.text = string.Empty;
                UIManager.instance.hudAttributes.bonusText.text = string.Empty;
                fud.hideFUD(false);
                preZoomDistance = orbitTarget.defaultDistance;
            }

            // Slerp by deltaTime times speed is an easing step, not a timed tween. It approaches
            // the target without ever landing exactly, which is why the 0.5 threshold ends it.
            transform.position = Vector3.Slerp(transform.position, orbitTarget.transform.position, Time.deltaTime * orbitTargetChangeSpeed);
            targetCamera.transform.localPosition = Vector3.Slerp(targetCamera.transform.localPosition, new Vector3(0, 0, distance), Time.deltaTime * orbitTargetChangeSpeed);
        }
        else if (Mathf.Abs(targetCamera.transform.localPosition.z - distance) > 40)
        {
            targetCamera.transform.localPosition = Vector3.Slerp(targetCamera.transform.localPosition, new Vector3(0, 0, distance), Time.deltaTime * orbitTargetChangeSpeed);
            highlightContinentIfInFocus();

            // The additional logic is here to ensure that continents are highlighted even if the distance isn't 0.
            // Otherwise they would only get highlighted if the user has manually rotated the globe.
            if (orbitTarget != null && TerritoryManager.instance.continentCurrentlyHightlighted == null)
            {
                TerritoryManager.instance.setContinentHighlighted(orbitTarget.name);
            }
        }
        else if (transform.localPosition != Vector3.zero)
        {
            transform.localPosition = Vector3.zero;
            highlightContinentIfInFocus();

            // The additional logic is here to ensure that continents are highlighted even if the distance isn't 0.
            // Otherwise they would only get highlighted if the user has manually rotated the globe.
            if (orbitTarget != null && TerritoryManager.instance.continentCurrentlyHightlighted == null)
            {
                TerritoryManager.instance.setContinentHighlighted(orbitTarget.name);
            }
        }

        //If we are transitioning from one region to another calculate the upward vector of rotation and start moving on the X
        //and Y axis until we look directly at the target
        if (isCentering && startCenteringPoint != Vector3.zero && targetCenteringPoint != Vector3.zero)
        {
            StartCoroutine(rotateCameraBetweenPoints(startCenteringPoint, targetCenteringPoint));
            // One turn a selection: the coroutine runs over several frames and must not be started again on each.
            isCentering = false;
        }

        if (isAutoRotating)
        {
            // Within 2 degrees the turn counts as done. This avoids the long tail of an easing
            // Slerp.
            if (Quaternion.Angle(transform.rotation, targetRotation) > 2.0f)
            {
                transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, autoRotateSpeed * Time.deltaTime);
            }
            else
            {
                isAutoRotating = false;

                //If the user has not seen the FTUE 5 times yet and they are movingout of the tutorial mode then show it
                if (countFTUEShown < 5 & GameManager.instance.currentMode == GameMode.placement)
                {
                    fud.showFTUE(new Vector2(Screen.width / 2, Screen.height / 2));
                    countFTUEShown++;
                }
            }
        }
    }

    private IEnumerator rotateAround()
    {
        // Adding 180 to y aims the half-turn at the far side of the globe. The 2 second loop runs
        // one frame past a ratio of 1, and Slerp clamps that last step.
        targetAngle.eulerAngles = transform.rotation.eulerAngles + (180 * Vector3.up);

        Quaternion startAngle = transform.rotation;
        float targetTime = 2.0f;
        float elapsedTime = 0.0f;
        float ratio = 0.0f;

        while (ratio <= 1)
        {
            ratio = elapsedTime / targetTime;
            elapsedTime += Time.deltaTime;

            transform.rotation = Quaternion.Slerp(startAngle, targetAngle, ratio);

            yield return null;
        }
    }

    void LateUpdate()
    {
    }
    #endregion

    #region Private Methods

    /// <summary>
    /// Perfotms a touch in the custom fashion in which our codes rotation operates. Takes the vector of the hit point and
    /// rotates to look as it it were centered
    /// </summary>
    void rotateCamera()
    {
        float touchCooldown = Constants.TOUCH_COOLDOWN_TIME;

        Touch userTouch = Input.GetTouch(0);

        //Set up the raycast of the touch so we can see where the touch hit
        RaycastHit hitTargetLayerMask;
        Ray ray = targetCamera.ScreenPointToRay(userTouch.position);

        //Cast the ray of the touch,  if it has hit return true
        bool hitWithTargetLayerMask = Physics.Raycast(ray, out hitTargetLayerMask, 5000f, cameraTargetLayerMask);

        //Grab the vector of the surface it hit
        if (userTouch.phase == TouchPhase.Began)
        {
            if (!rotationIgnoreTouch && !fud.showingMenu)
                isAutoRotating = false;

            //Keep track of the touch start
            beginTouchPoint = userTouch.position;

            //Begin a new rotation of the globe by definiing where we started the last one
            startDragPosition = beginTouchPoint;

            //Stop the existing torque around the axis
            GetComponent<Rigidbody>().angularVelocity = new Vector3(0.0f, 0.0f, 0.0f);

            //Reset the start time of the touch
            startTouchTime = Time.time * 1000;

            if (orbitTarget != null && hitWithTargetLayerMask)
            {
                // A hit on a camera-target collider other than the current orbit target counts as
                // starting outside, so the drag spins the globe instead of selecting.
                if (hitTargetLayerMask.collider.name != orbitTarget.name)
                {
                    beganTouchOutsideCollider = true;
                }
            }
        }

        //If the user has not attempted to move the camera, check if they are trying to view the FUD
        if (userTouch.phase == TouchPhase.Moved
            && Vector2.Distance(userTouch.position, beginTouchPoint) > fudActivationSensitivity * Screen.dpi)
        {
            //Reset the time since last touch, they are moving around the earth and no need to show FUD
            touchHoldDuration = 0;

            movedDuringPress = true;

            //If the user moves drastically during the touch after showing the FUD, hide it
            if (!continousTouch)
            {
                showMenu = false;
                fud.hideFUD(false);
            }
        }

        if (userTouch.phase == TouchPhase.Ended)
        {
            // The tap threshold is fudActivationSensitivity inches, converted to pixels with
            // Screen.dpi.
            if (Vector2.Distance(userTouch.position, beginTouchPoint) < fudActivationSensitivity * Screen.dpi && touchHoldDuration < touchCooldown && !showMenu)
            {
                // A short tap that stayed still pushes the hold counter past the cooldown. That
                // lets the release frame further down select the territory as if it had been held.
                touchHoldDuration = touchCooldown + 1;
            }
            else
            {
                touchHoldDuration = 0;
            }

            continousTouch = false;
            movedDuringPress = false;
            beganTouchOutsideCollider = false;
        }

        if (!showMenu)
        {
            RaycastHit hitTerritoryLayerMask;
            bool hitOnlyTerritory = Physics.Raycast(ray, out hitTerritoryLayerMask, 5000f, territoryLayerMask);


            // Touches that began off the target collider never select or switch territory. This
            // keeps a drag that started in space from grabbing land as it passes over.
            if (hitOnlyTerritory && !beganTouchOutsideCollider)
            {
                startDragPosition = userTouch.position;

                if (TerritoryManager.instance != null)
                {
                    Territory selectedTerritory = TerritoryManager.instance.getTerritoryByName(hitTerritoryLayerMask.collider.name);

                    //Stops the currently highlighted continent from unhighlighting in a weird timing issue when a new continent is being selected.
                    highlightContinentIfInFocus();

                    bool startCountdown = false;

                    //There are many cases, even in one collider but in different layer masks for the terrirory, that the raycast will have a null territory component.
                    //In that case, we use the collider to set the new camera target.
                    if (selectedTerritory != null)
                    {
                        // A target switch is only worth counting toward when the touched territory
                        // belongs to a different camera target than the current one.
                        startCountdown = orbitTarget != selectedTerritory.cameraTarget;
                    }
                    else
                    {
                        startCountdown = orbitTarget != hitTerritoryLayerMask.collider.gameObject.GetComponent<CameraTarget>();
                    }

                    //If the user is attempting to move the globe then allow rotation
                    //(the dpi affects each mobile platform and makes it more standard, it gets the dpi per inch of screen real estate so large screened devices are more sensitive)
                    if (userTouch.phase == TouchPhase.Stationary
                        || (userTouch.phase == TouchPhase.Moved && userTouch.deltaPosition.magnitude < fudActivationSensitivity * Screen.dpi))
                    {
                        //If the user is not trying to display the FUD then increment the count since last interaction, 
                        //this part prevents the user form moving without intention of seeing their land and seeing the FUD
                        if (!movedDuringPress)
                            touchHoldDuration += Time.deltaTime;

                        totalTouchDelta = 0;
                    }

                    //If we have held for the amount of ticks defined by the hold time then set the region as the new target
                    if (touchHoldDuration > touchCooldown 
                        && startCountdown)
                    {
                        //If someone has actually grabbed the territory and 
                        //the camera target they grabbed is different from the current camera target, switch the targets
                        if (selectedTerritory != null)
                        {
                            orbitTarget = selectedTerritory.cameraTarget;
                        }
                        else
                        {
                            orbitTarget = hitTerritoryLayerMask.collider.gameObject.GetComponent<CameraTarget>();
                        }

                        distance = orbitTarget.defaultDistance;

                        if (ApplicationManager.instance.fastSwitch.cameraTarget == orbitTarget)
                        {
                            ApplicationManager.instance.fastSwitch.toggleTarget(true, true);
                        }
                    }

                    //If this is the first time we have held for the margin get the HUD and that region selected
                    if (touchHoldDuration > touchCooldown 
                        && !longSelected 
                        && !showMenu && !fud.showingMenu 
                        && selectedTerritory != null)
                    {
                        setTerritorySelected(selectedTerritory, hitTerritoryLayerMask.point);
                    }
                    else
                    {
                        longSelected = false;
                    }
                }
            }
            else
            {
                if (userTouch.phase == TouchPhase.Began)
                {
                    beganTouchOutsideCollider = true;
                }

                //If the user begins touching and then drags off of the hitbox of the shape we have no data to work with and need to start 
                //increasing the deltaTouch anyways and spin off after
                if (totalTouchDelta > 0)
                {
                    // Dividing by the milliseconds since the touch began turns the summed drag
                    // angle into degrees per millisecond, so a quick flick spins harder than a
                    // slow drag over the same arc. The torque axis is the mean of the per-frame
                    // cross-product axes collected while the finger was on the target.
                    totalTouchDelta /= Time.time * 1000 - startTouchTime;
                    Vector3 torque = averageUpVector / numberOfUpVectors * (totalTouchDelta * inertiaStrength);
                    GetComponent<Rigidbody>().AddTorque(torque);
                }

                totalTouchDelta = 0;

                pointToRotateTo = Vector3.zero;

                numberOfUpVectors = 0;
                averageUpVector = Vector3.zero;

                //Rotates the camera around the globe 
                //
                //use a quadratic funciton determine how far we are zoomed, from 0 to 6.5 its basically linear, limit to 6.5 zoom
                /* HONNESTY NOTE: In an attempt to save me from writing a tool that measures rotations per screen pixel for various zoom settings, 
                 * I asked a friend that works with this math at my university and he hooked up the formulas and values.  
                 * The quadratic equation to determine camera rotation speed is 
                 * y = (-0.719847)(x^2) + 13.5295(x) + -12.6797   where x = distance / orbitTarget.radius and y = camera rotation speed.
                 */
                float distancePerOne = distance / orbitTarget.radius;
                // The speed follows a quadratic in x = distance / radius. For example, x = 2 gives
                // -0.719847*4 + 13.5295*2 - 12.6797 = 11.5, and x = 6.5 gives about 45.9. The
                // curve peaks near x = 9.4 and falls again beyond it.
                rotationSpeed = (distancePerOne * distancePerOne) * QUADTRADIC_CONSTANT_CAMERA_SPEED_A + 
                    distancePerOne * QUADTRADIC_CONSTANT_CAMERA_SPEED_B + QUADTRADIC_CONSTANT_CAMERA_SPEED_C;

                //Some magic to make sure we see all of the globe, without this if the amount you rotation vertically
                //is dependant on the amount of rotation you can do horizontally
                float verticalRotation = transform.eulerAngles.x;

                // Euler x is reported in 0..360, so angles above 90 are mapped to negatives. For
                // example, 300 becomes -60, which keeps the tilt scaling symmetric above and below
                // the equator.
                if (verticalRotation > 90.0f)
                {
                    verticalRotation -= 360.0f;
                }

                float degreesToRotateHorizontallyPerTouch = 0f;
                float degreesToRotateVerticallyPerTouch = 0f;

                //Calculate if we should horizontally roatate the camera and to what degree (we can roatte the camera horiontally and vertically on the same frame)
                //If we should be zooming out faster than vertical, the scale down the rotation speed exponentially and then scale up horizontal rotation to corrsepond with the speed
                float adjustedRotationSpeed = rotationSpeed * ((1 - Mathf.Abs(verticalRotation) / 100f));

                // A zero start coordinate means no drag is active. The start is reset to
                // Vector2.zero on release, so the first frame after a new touch does not jump.
                if (startDragPosition.x != 0.0f)
                {
                    // Pixel movement is divided by the shorter screen side and multiplied by dpi.
                    // This keeps degrees per swipe similar across resolutions and orientations.
                    degreesToRotateHorizontallyPerTouch = (userTouch.position.x - startDragPosition.x) / smallScreenSize * Screen.dpi * Time.deltaTime * adjustedRotationSpeed;

                    degreesToRotateHorizontallyPerTouch *= rotationSpeedCorrection;
                }
                else
                {
                    degreesToRotateHorizontallyPerTouch = 0.0f;
                }

                if (startDragPosition.y != 0.0f)
                {
                    degreesToRotateVerticallyPerTouch = (userTouch.position.y - startDragPosition.y) / smallScreenSize * Screen.dpi * Time.deltaTime * rotationSpeed;

                    degreesToRotateVerticallyPerTouch *= rotationSpeedCorrection;
                }
                else
                {
                    degreesToRotateVerticallyPerTouch = 0.0f;
                }
                
                transform.Rotate(degreesToRotateVerticallyPerTouch, degreesToRotateHorizontallyPerTouch, 0.0f);

                // The start is advanced every frame, so each frame rotates only by that frame's
                // movement, not the whole drag.
                startDragPosition = userTouch.position;
            }
        }

        /* Returns a vector perpendicular to two others */
        Vector3 vectorPerpendicularToOtherTwo = Vector3.up;

        //Below is our math for rotating around the sphere to see the point that the user touched as if it were directly in the fron of them
        if (!showMenu
            && orbitTarget != null
            && hitWithTargetLayerMask
            && previousTouchPoint != userTouch.position
            && hitTargetLayerMask.collider.name == orbitTarget.name)
        {
            // The first hit of a drag is latched as the anchor point. Every later frame rotates so
            // the point under the finger returns toward it. The anchor is cleared with
            // Vector3.zero, which is why zero is treated as unset.
            if (pointToRotateTo == Vector3.zero)
            {
                pointToRotateTo = hitTargetLayerMask.point;
            }

            //Creates a vector that can be used to show the current "up" of the globe          
            Vector3 vectorFromCenterOfGlobe = hitTargetLayerMask.point - transform.position;

            Vector3 vectorFromNewUpOfGlobe = pointToRotateTo - transform.position;

            //Will always create a perpendicular vector using the vector to the new point and the current up point as the origin
            vectorPerpendicularToOtherTwo = Vector3.Cross(vectorFromCenterOfGlobe, vectorFromNewUpOfGlobe);

            vectorPerpendicularToOtherTwo = vectorPerpendicularToOtherTwo.normalized;

            //Uses the GameObjectExtensions class to determine the signed angle to the new up vector
            float angleBetween = GameObjectExtensions.AngleSigned(vectorFromCenterOfGlobe, vectorFromNewUpOfGlobe, vectorPerpendicularToOtherTwo);

            //Increases the total Touch Delta, used later for the spinning off
            totalTouchDelta += angleBetween;
            numberOfUpVectors += 1;
            averageUpVector += vectorPerpendicularToOtherTwo;

            //Rotates about the game object around provided origin
            transform.Rotate(vectorPerpendicularToOtherTwo, angleBetween, Space.World);

            //We need to make sure the user never gets upside down, make sure we keep our x and y rotation when we 
            //reset the z and w so we remain in the same orientation
            transform.rotation = Quaternion.Euler(new Vector3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, 0));

            //Now that we have rotated to the center of our vision we need to fix our camera rotation so the stars stay in their same nook
            targetCamera.transform.localPosition = new Vector3(targetCamera.transform.localPosition.x,
                                             Vector3.Dot(targetCamera.transform.forward, Vector3.down),
                                             targetCamera.transform.localPosition.z);

            previousTouchPoint = userTouch.position;
        }


        if (userTouch.phase == TouchPhase.Ended)
        {
            //Increases the total Touch Delta, used later for the spinning off
            if (totalTouchDelta > 0)
            {
                // The same conversion as in the off-collider branch: summed angle over touch
                // duration in milliseconds gives degrees per millisecond. It is scaled by
                // inertiaStrength and applied along the averaged axis so the globe keeps spinning
                // after release.
                totalTouchDelta /= Time.time * 1000 - startTouchTime;
                Vector3 torque = averageUpVector / numberOfUpVectors * (totalTouchDelta * inertiaStrength);
                GetComponent<Rigidbody>().AddTorque(torque);

                totalTouchDelta = 0;

                pointToRotateTo = Vector3.zero;

                numberOfUpVectors = 0;
                averageUpVector = Vector3.zero;
            }

            //Mark where the swipe ended so when we magnitude // speed up the rotation we do not have the extra offsets and 
            //their calculations confused
            startDragPosition = Vector2.zero;
        }
    }

    public void setTerritorySelected(Territory territory, Vector3 hitPoint)
    {
        // Own territories either take a reinforce-card destination or open the territory HUD.
        // Others can only be nuke targets, and only while that selection is armed.
        if (territory.currentOwner == GameManager.instance.currentPlayersTurn)
        {
            if (CardManager.instance.reinforceCardExecution)
            {
                CardManager.instance.targetTerritory = territory;
                centerOnTerritory(territory);
                
                UserNotificationManager.instance.showConfirmationDialog("Confirm Destination: " + territory.name, "Reinforce", "Worm Hole", CardManager.instance.executeReinforceCard, "Cancel", CardManager.instance.cancelReinforce);
                UIManager.instance.showingMenu = true;
                // The flag is cleared right away, so one long press consumes the card selection. A
                // second press takes the normal path.
                CardManager.instance.reinforceCardExecution = false;
            }
            else
            {
                targetCenteringPoint = hitPoint;
                TerritoryManager.instance.setContinentHighlightedFromTerritory(territory);

                touchHoldDuration = 0;
                fud.setSelectedTerritory(territory);
                longSelected = true;
                showMenu = true;
                isCentering = true;
                startCenteringPoint = territory.getCenterPoint();
                continousTouch = true;
            }
        }
        else
        {
            if (CardManager.instance.nukeCardSelection)
            {
                CardManager.instance.targetTerritory = territory;
                centerOnTerritory(territory);

                SoundManager.PlaySFX("alarmSlow", false, 0f, float.MaxValue, float.MaxValue, new Vector3());

                UserNotificationManager.instance.showConfirmationDialog("Confirm target: " + territory.name, "Launch", "Nuclear Device", CardManager.instance.executeNuclearCardAttack, "Cancel",
                    UIManager.instance.hudAttributes.hideConfirmationDialog);

                CardManager.instance.nukeCardSelection = false;
            }
        }  
    }

    /// <summary>
    /// Rotates camera on a slerp from current position to destination.
    /// </summary>
    public void centerOnTerritory(Territory territory, bool ignoreTouch = false, float rotationSpeed = 1)
    {
        // With a null territory, nothing changes and any running turn continues.
        if (territory == null) { return; }

        rotationIgnoreTouch = ignoreTouch;
        autoRotateSpeed = rotationSpeed;

        if (idleSpinning != null)
        {
            idleSpinning.stopSpinning();
        }

        // The previous orbit target is handed to FastSwitch before the new one is set, so the
        // switch can return to where the camera was.
        if (territory != null && FastSwitch.instance.cameraTarget != territory.cameraTarget)
        {
            FastSwitch.instance.cameraTarget = orbitTarget;

            orbitTarget = territory.cameraTarget;
            ApplicationManager.instance.fastSwitch.toggleTarget(true, true);

            distance = orbitTarget.defaultDistance;
            preZoomDistance = distance;
        }

        //Set the position in terms of world space not relative to the region since its been rotated, rotate relative to this transform position and into world coordinates
        targetRotation = Quaternion.LookRotation(territory.centerPoint.position - territory.cameraTarget.transform.position);

        isAutoRotating = true;

        // Any region that was moved to and is currently in focus gets highlighted, regardless of who owns it.
        TerritoryManager.instance.setContinentHighlightedFromTerritory(territory);
    }

    private IEnumerator centerOnTerritoryEnumerator(Territory territory, bool ignoreTouch = false, float rotationSpeed = 1)
    {
        rotationIgnoreTouch = ignoreTouch;
        autoRotateSpeed = rotationSpeed;


        if (idleSpinning != null)
        {
            idleSpinning.stopSpinning();
        }

        if (orbitTarget != territory.cameraTarget)
        {
            orbitTarget = territory.cameraTarget;
            distance = orbitTarget.defaultDistance;
        }

        //Set the position in terms of world space not relative to the region since its been rotated, rotate relative to this transform position and into world coordinates
        targetRotation = Quaternion.LookRotation(territory.centerPoint.position - territory.cameraTarget.transform.position);

        isAutoRotating = true;

        if (ApplicationManager.instance.fastSwitch.cameraTarget == territory.cameraTarget)
        {
            ApplicationManager.instance.fastSwitch.toggleTarget(true, true);
        }

        //Slerp from the current rotation to the target over 1 / rotationSpeed seconds

        float overTime = 1 / rotationSpeed;
        float startTime = Time.time;

        Quaternion startRotation = transform.rotation;

        // Progress is measured by wall time over 1 / rotationSpeed seconds. A speed of 2 gives a
        // 0.5 second turn, and a speed of 0 makes overTime infinite.
        float percentComplete = (Time.time - startTime) / overTime;
        while (Time.time < startTime + overTime)
        {
            percentComplete = (Time.time - startTime) / overTime;

            transform.rotation = Quaternion.Slerp(startRotation,
                                                  targetRotation,
                                                  percentComplete);
            yield return null;
        }

        isAutoRotating = false;

        //If the user has not seen the FTUE 5 times yet and they are movingout of the tutorial mode then show it
        if (countFTUEShown < 5 & GameManager.instance.currentMode == GameMode.placement)
        {
            fud.showFTUE(new Vector2(Screen.width / 2, Screen.height / 2));
            countFTUEShown++;
        }

        TerritoryManager.instance.setContinentHighlightedFromTerritory(territory);
    }

    private Vector2 startPinchDelta;

    /// <summary>
    /// Zooms camera from the touch delta from the previous frame, how much the touches move based on eachother.
    /// Execution of updating previous frames for execution rely in Update() if you need to modify the method
    /// </summary>
    private void zoomCamera()
    {
        Vector3 newCameraPosition = targetCamera.transform.position;
        Vector2 deltaTouch = (Input.touches[0].position - Input.touches[1].position) * zoomSensitivity;

        // The first pinch frame stores the finger separation. Later frames compare against the
        // previous frame's separation, because the baseline is overwritten below.
        if (startPinchDelta == Vector2.zero)
        {
            startPinchDelta = deltaTouch;
        }
        else
        {
            Vector2 distancePinchDelta = startPinchDelta - deltaTouch;
            // Fingers closing together move the camera out, and spreading them moves it in. Each
            // frame the amount is the length of the change in the scaled separation vector.
            if (startPinchDelta.magnitude > deltaTouch.magnitude)
            {
                distance += distancePinchDelta.magnitude;
            }
            else
            {
                distance -= distancePinchDelta.magnitude;
            }
        }

        if (orbitTarget != null)
        {
            //First clamp the distance the camera can move away from base before considering the alignment
            distance = Mathf.Clamp(distance, orbitTarget.minDistance, orbitTarget.maxDistance);

            Vector3 negDistance = targetCamera.transform.position - transform.position;

            // The camera keeps its current direction from the pivot and only its range changes. A
            // Slerp with t = 1 lands exactly on the new position.
            newCameraPosition = transform.position + (negDistance.normalized * distance);

            // The baseline only advances while there is an orbit target. Without one, the pinch
            // keeps measuring from its first frame.
            startPinchDelta = deltaTouch;

            targetCamera.transform.position = Vector3.Slerp(targetCamera.transform.position, newCameraPosition, 1);
        }
    }


    /// <summary>
    /// Zooms the camera to a certain percentage between orbitTarget.radius and orbitTarget.maxdistance.
    /// </summary>
    /// <param name="distancePercentage">Percentage of distance between orbitTarget.radius and orbitTarget.maxdistance. 0 - 1</param>
    public void zoomCamera(float distancePercentage)
    {
        if (ignoreInput) { return; }

        // preZoomDistance only ever grows here, so repeated temporary zooms return to the farthest
        // distance seen before them.
        if (preZoomDistance < distance)
        {
            preZoomDistance = distance;               
        }
        // A percentage of 0 puts the camera at the globe's radius and 1 at maxDistance. For
        // example, radius 10, max 30 and 0.5 give 20.
        distance = orbitTarget.radius + ((orbitTarget.maxDistance - orbitTarget.radius) * distancePercentage);
    }


    /// <summary>
    /// Resets the zoom distance to whatever is in preZoomDistance, or if not 0, distanceToResetTo.
    /// </summary>
    /// <param name="distanceToResetTo">Optional, if not set, will pass 0 and set the orbit to the preZoomDistance.</param>
    public void resetPreZoomDistance(float distanceToResetTo = 0)
    {
        // While a camera transition runs, the distance is left alone so the transition's end state
        // is not disturbed.
        if (callingReturn) { return; }

        // A zero argument means "use the stored distance". A stored value of zero means nothing
        // was stored, so the distance stays.
        if (distanceToResetTo == 0 && preZoomDistance != 0)
        {
            distance = preZoomDistance;
        }
        else if (distanceToResetTo != 0)
        {
            distance = distanceToResetTo;
        }

        if (targetCamera.transform.parent == transform)
        {
            targetCamera.transform.localRotation = Quaternion.Euler(0, 180, 0);
        }
    }

    /// <summary>
    /// Private method called after camera is tapped and centers the camera view on the user touch.
    /// </summary>
    private IEnumerator rotateCameraBetweenPoints(Vector3 startPoint, Vector3 targetPoint)
    {
        //Calculate the finishing up direction now, this is static, as long as we are not modifying the 
        //target we do not need to regenerate this gargabe every frame
        Vector3 startPointNormalized = (startPoint - transform.position).normalized;
        Vector3 targetPointNormalized = (targetPoint - transform.position).normalized;

        //Will always create a perpendicular vector using the vectors of the selected start and end
        Vector3 axisToRoatateAround = Vector3.Cross(startPointNormalized, targetPointNormalized);

        //Gets the angle between the two positions using dot product and inverse cos, that gives the the angle in radians, needs to be converted to degrees
        //point in a direction and some distance in the ray wsholow, get the angle between more staring point center and ending poit
        var theta = (180.0f / Mathf.PI) * Mathf.Acos(Vector3.Dot(startPointNormalized, targetPointNormalized));

        //How many interpolation points we should go through until we finish the transition
        float steps = centerOnSpeed;

        int count = 0;

        // The turn is split into centerOnSpeed equal steps, one per frame. Its length is therefore
        // tied to frame count, not time. A value below 1 runs no steps at all.
        while (count < (int)centerOnSpeed)
        {
            transform.Rotate(axisToRoatateAround, -theta / steps, Space.World);

            count++;

            yield return 0;
        }

        //Now reset the values hold that boolean so we exit out of this method, and set the centering to none
        startCenteringPoint = Vector3.zero;
        targetCenteringPoint = Vector3.zero;
        isCentering = false;
    }
    #endregion

    /// <summary>
    /// Rotates the target transform to look at the transform provided with element distance and a linear smoothing.
    /// </summary>
    /// <param name="transformToLookAt">Transform the camera target should look at once executed.</param>
    /// <param name="overTime">How long in seconds it should take to look at the target.</param>
    public IEnumerator lookAtTransform(Transform transformToLookAt, float overTime)
    {
        if (targetCamera.transform.parent != transform)
        {
            // Starting a look stops every other coroutine on this component, including transitions
            // and the victory loop.
            StopAllCoroutines();

            callingReturn = false;

            Quaternion endRotation = Quaternion.LookRotation(transformToLookAt.position - targetCamera.transform.position, targetCamera.transform.up);

            Quaternion startRotation = targetCamera.transform.rotation;

            float startTime = Time.time;
            float percentComplete = (Time.time - startTime) / overTime;
            // Calling a return sets callingReturn and ends the look early, so the camera is not
            // fought over by two coroutines.
            while (percentComplete < 1 && !callingReturn)
            {
                percentComplete = (Time.time - startTime) / overTime;

                targetCamera.transform.rotation = Quaternion.Lerp(startRotation,
                                                      endRotation,
                                                      percentComplete);
                yield return 0;
            }
        }
    }

    /// <summary>
    /// Sets the camera as a child of a given transform and moves it to face its origin.
    /// </summary>
    /// <param name="targetTransform">Transform to set the camera as a child of.</param>
    public void attachCameraToTransform(Transform targetTransform)
    {
        if (!callingReturn)
        {
            // The local pose is saved before leaving, so the return can restore it. A second
            // attach during a transition is ignored so the pose is not overwritten with a midway
            // value.
            positionPlaceholder = targetCamera.transform.localPosition;
            rotationPlaceholder = targetCamera.transform.localRotation;

            if (!ignoreInput && !victoryCameraEnabled)
            {
                StopAllCoroutines();

                //Prevent the transitionCameraToTransform coroutine from being stopped by the StopAllCoroutines called when this is triggered.
                callingReturn = false;

                StartCoroutine(transitionCameraToTransform(targetTransform, Vector3.zero, Quaternion.identity));
            }
        }
    }

    /// <summary>
    /// Resets the camera to its original parent, position and rotation and re-enables input.
    /// </summary>
    public void returnCameraToOriginalPosition()
    {
        // A return only happens while input is locked, which is the state an attach leaves behind.
        if (ignoreInput)
        {
            StopAllCoroutines();

            //Prevent the transitionCameraToTransform coroutine from being stopped by the StopAllCoroutines called when this is triggered.
            callingReturn = false;

            StartCoroutine(transitionCameraToTransform(transform, positionPlaceholder, rotationPlaceholder));

            if (!victoryCameraEnabled)
            {
                ignoreInput = false;
            }
            else
            {
                StartCoroutine(victoryCamera());
            }

            ignoreMovementUpdates = false;
        }
    }

    /// <summary>
    /// Underlying coroutine that modifies the camera position and orientation to given parameters.
    /// </summary>
    /// <param name="targetTransformParent">Transform that the camera should become the child of.</param>
    /// <param name="targetPosition">Local position the transform should be.</param>
    /// <param name="targetRotation">Local rotation the transform should be.</param>
    private IEnumerator transitionCameraToTransform(Transform targetTransformParent, Vector3 targetPosition, Quaternion targetRotation)
    {
        callingReturn = true;
        ignoreInput = true;
        ignoreMovementUpdates = true;

        // World position is kept when re-parenting, so the interpolation below starts from where
        // the camera visibly is.
        targetCamera.transform.SetParent(targetTransformParent, true);

        //Wait for camera to have it's transform parent set.
        yield return null;
        // Scale is reset after the parent change has taken effect for a frame, so inherited scale
        // from the new parent does not distort the camera.
        targetCamera.transform.localScale = Vector3.one;

        Vector3 startPosition = targetCamera.transform.localPosition;
        Quaternion startRotation = targetCamera.transform.localRotation;

        float elapsedTime = 0f;
        float overTime = 0.8f;

        float percentComplete = 0;

        // elapsedTime accumulates deltaTime over 0.8 seconds. The last step may overshoot 1, so
        // the exact pose is set after the loop.
        while (percentComplete < 1)
        {
            elapsedTime += Time.deltaTime;
            percentComplete = elapsedTime / overTime;

            targetCamera.transform.localRotation = Quaternion.Slerp(startRotation, targetRotation, percentComplete);
            targetCamera.transform.localPosition = Vector3.Slerp(startPosition, targetPosition, percentComplete);

            yield return null;
        }

        // Arriving in post-game mode starts the victory orbit, which again locks input.
        if (GameManager.instance.currentMode == GameMode.postGame)
        {
            startVictoryCamera();
        }

        targetCamera.transform.localPosition = targetPosition;
        targetCamera.transform.localRotation = targetRotation;

        callingReturn = false;
    }

    /// <summary>
    /// Setter method for beginning victory camera animation.
    /// </summary>
    public void startVictoryCamera()
    {
        victoryCameraEnabled = true;
        ignoreInput = true;

        if (orbitTarget != null)
        {
            distance = orbitTarget.maxDistance;
        }

        isAutoRotating = false;

        TerritoryManager.instance.setContinentHighlighted(string.Empty);

        // The victory loop replaces every other camera coroutine and runs until stopVictoryCamera
        // clears the flag.
        StopAllCoroutines();
        StartCoroutine(victoryCamera());
    }

    /// <summary>
    /// Setter method for stopping victory camera animation.
    /// </summary>
    public void stopVictoryCamera()
    {
        ignoreInput = false;
        victoryCameraEnabled = false;
    }

    /// <summary>
    /// Underlying coroutine for victory animation of the camera, which zooms in and out while the globe rotates slowly.
    /// </summary>
    private IEnumerator victoryCamera()
    {
        while (victoryCameraEnabled)
        {
            // Distance ping-pongs between the target's defaultDistance and maxDistance. Without an
            // orbit target there are no limits and it drifts in one direction forever.
            if (zoomingIn)
            {
                distance -= victoryCameraZoomSpeed * Time.deltaTime;

                if (orbitTarget != null && distance < orbitTarget.defaultDistance)
                {
                    distance = orbitTarget.defaultDistance;
                    zoomingIn = false;
                }
            }
            else
            {
                distance += victoryCameraZoomSpeed * Time.deltaTime;

                if (orbitTarget != null && distance > orbitTarget.maxDistance)
                {
                    distance = orbitTarget.maxDistance;
                    zoomingIn = true;
                }
            }

            transform.Rotate(0, victoryCameraRotationSpeed * Time.deltaTime, 0);

            yield return null;
        }
    }

    public void highlightContinentIfInFocus()
    {
        if (ignoreInput)
        {
            return;
        }

        //Highlight focused continent.
        if (targetCamera != null)
        {
            // The ray goes from the camera to the globe's centre, so it finds whichever territory
            // sits in the middle of the view.
            Ray ray = new Ray(targetCamera.transform.position, transform.position - targetCamera.transform.position);
            RaycastHit hitInfoTerritories;
            bool hitOnlyTerritories = Physics.Raycast(ray, out hitInfoTerritories, 5000f, territoryLayerMask);

            if (hitOnlyTerritories && TerritoryManager.instance != null)
            {
                Territory foundTerritory = TerritoryManager.instance.getTerritoryByName(hitInfoTerritories.collider.name);


                if (foundTerritory != null)
                {
                    //Only highlight continents that belong to the current orbit target
                    if (foundTerritory.cameraTarget == orbitTarget)
                    {
                        TerritoryManager.instance.setContinentHighlightedFromTerritory(foundTerritory);
                    }
                }
            }
        }
    }
}
