using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Select object component allows games objects to provide information about their self when they are selected.
/// Such as showing their HUD.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(MeshCollider))]
public class Territory : MonoBehaviour
{
    //Note: in non 3D terms the territory is the fortress.
    //The territory transform is the small box that the fortress is actually built on.
    //Public Members

    /// <summary>
    /// Prefabs need this to do raycast from the point of the fingerPrint then snap to this transform.
    /// </summary>
    public Transform centerPoint;


    public bool isInAttackQueue { get; set; }

    /// <summary>
    /// The default owner.
    /// </summary>
    public int defaultOwner = -2;

    /// <summary>
    /// Gets or sets a value indicating whether this Territory has been selected for an attack that was initiated from this Territory.
    /// </summary>
    /// <value><c>true</c> if started attack from this territory; otherwise, <c>false</c>.</value>
    public bool startedAttackFromThisTerritory { get; set; }
    /// <summary>
    /// Holds the number of armies the territory has
    /// </summary>
    private int numberOfArmies;

    //holds the player who is associated with the territory
    private Player owner;

    /// <summary>
    /// Gets or sets the border.
    /// </summary>
    /// <value>The border.</value>
    public MeshRenderer border;

    /// <summary>
    /// The mesh renderer.
    /// </summary>
    private MeshRenderer meshRenderer;

    public Fortress fortress
    {
        get;
        set;
    }

    /// <summary>
    /// Gets or sets a value indicating whether the territory color transition has finished.
    /// </summary>
    public bool territoryTransitionComplete
    {
        get;
        set;
    }

    /// <summary>
    /// The label size.
    /// </summary>
    public float labelSize;

    /// <summary>
    /// The camera target.
    /// </summary>
    public CameraTarget cameraTarget;

    /// <summary>
    /// The place at exact center point.  Used for viceCaptain and snappy planets.
    /// </summary>
    public bool placeAtExactCenterPoint;

    /// <summary>
    /// The fortress base.
    /// </summary>
    public MeshRenderer fortressBase;

    /// <summary>
    /// The number of armies showing.
    /// </summary>
    private int numberOfArmiesShowing;

    /// <summary>
    /// The dissolveOnTransition.
    /// </summary>
    private DissolveOnTransition dissolveOnTransition;

    /// <summary>
    /// The default scale.
    /// </summary>
    /// <value>The default scale.</value>
    public Vector3 defaultScale { get; private set; }

    /// <summary>
    /// The transitioning territory mutex.
    /// </summary>
    private bool transitionTerritoryMutex = false;

    /// <summary>
    /// The fighters currently heading to the territory.
    /// </summary>
    /// <value>The fighters in flight.</value>
    public List<Fighter> fightersInFlight { get; set; }

    /// <summary>
    /// The surfaceNormal.
    /// </summary>
    private Vector3 surfaceNormalToFortress;

    /// <summary>
    /// Gets or sets the surface normal.
    /// </summary>
    /// <value>The surface normal.</value>
    public Vector3 surfaceNormal
    {
        get
        {
            // The getter recomputes the value each time from centerPoint and the planet center, so
            // a value given to the setter is replaced on the next read.
            surfaceNormalToFortress = (centerPoint.position - cameraTarget.transform.position).normalized;
            return surfaceNormalToFortress;
        }
        set
        {
            surfaceNormalToFortress = value;
        }
    }

    #region Methods

    /// <summary>
    /// Create any prefabs and set our territory with a clear material.
    /// </summary>
    private void Awake()
    {
        // grab copies of dissolvers to this Territory
        if (TerritoryManager.instance != null)
        {
            // Each territory gets its own DissolveOnTransition holding TerritoryManager's
            // settings, disabled until a transition starts. Without TerritoryManager it stays null
            // and an animated capture would throw.
            dissolveOnTransition = gameObject.AddComponent<DissolveOnTransition>();
            dissolveOnTransition.dissolvePattern = TerritoryManager.instance.dissolveOnTransition.dissolvePattern;
            dissolveOnTransition.dissolveShader = TerritoryManager.instance.dissolveOnTransition.dissolveShader;
            dissolveOnTransition.unlitDissolveShader = TerritoryManager.instance.dissolveOnTransition.unlitDissolveShader;
            dissolveOnTransition.dissolveSpeed = TerritoryManager.instance.dissolveOnTransition.dissolveSpeed;
            dissolveOnTransition.enabled = false;
        }


        if (GetComponent<Renderer>() != null)
        {
            GetComponent<Renderer>().sortingLayerName = "Territories";
        }

        // Assigned before instantiateLabels, because raycasts that select territories depend on
        // this layer.
        gameObject.layer = LayerMask.NameToLayer("Territory");
        //get the MinimumThreshold
        this.numberOfArmies = Constants.MINIMUM_ARMIES;
        //declare a colour
        Color newColor = Color.white;

        if (GetComponent<Renderer>() != null)
        {
            //assign the alpha. Setting it to the spots material won't work.
            newColor.a = 0.2f;
        }

        //set all text
        numberOfArmiesToDisplay = numberOfArmies;

        //instantiateFortress & label
        instantiateLabels();

        //assign the default scale to the inspector value.
        defaultScale = transform.localScale;

    }

    /// <summary>
    /// Create a list for the incoming fighters over the multiple attacks from multiple territories.
    /// </summary>
    void Start()
    {
        fightersInFlight = new List<Fighter>();

        numberOfArmiesToDisplay = numberOfArmies;


        getCameraTargetInParents();
    }

    /// <summary>
    /// Instantiates fortress and label
    /// </summary>
    void instantiateLabels()
    {
        // This runs from Awake, before Start's getCameraTargetInParents, so cameraTarget must
        // already be assigned in the inspector or by OnValidate. Otherwise this throws.
        surfaceNormal = (centerPoint.position - cameraTarget.transform.position).normalized;

        //add the height for the fortress from the center of the planet
        Vector3 fortressCenterPosition = cameraTarget.transform.position + surfaceNormal * (cameraTarget.radius + TerritoryManager.instance.fortressHeight);

        //now set the heading to an actual rotation. This way the fortress
        //will be pointing away from the planet
        Quaternion fortressHeading = Quaternion.identity;

        // LookRotation with a zero forward vector is invalid. This can happen when radius plus
        // fortressHeight is zero and the fortress sits at the planet's center.
        if ((fortressCenterPosition - cameraTarget.transform.position) != Vector3.zero)
        {
            fortressHeading = Quaternion.LookRotation(fortressCenterPosition - cameraTarget.transform.position, surfaceNormal);
        }

        if (FighterManager.instance != null && FighterManager.instance.fortressBase != null)
        {
            //Here is a copy of the fortress without the rest of the information, just the fortress base.
            fortressBase = Object.Instantiate(FighterManager.instance.fortressBase, fortressCenterPosition, fortressHeading);

            fortressBase.transform.localScale *= TerritoryManager.instance.animationScale;

            fortressBase.transform.SetParent(transform);
            // The Z rotation is forced to 270 after parenting, whatever the prefab or heading set.
            fortressBase.transform.localEulerAngles = new Vector3(fortressBase.transform.localEulerAngles.x, fortressBase.transform.localEulerAngles.y, 270);

            //hide the Base until the animation needs to start
            fortressBase.gameObject.SetActive(false);

            if (border != null)
            {


                border.GetComponent<Renderer>().sortingLayerName = "Territories";

                border.gameObject.SetActive(false);
            }

            meshRenderer = GetComponent<MeshRenderer>();

            if (meshRenderer != null)
            {

            }
        }
    }

    /// <summary>
    /// Gets a random number within a range, however the next number can't be within an exclusion range.
    /// This is used for randomly placing labels around a center point.
    /// </summary>
    /// <returns>The random number in range.</returns>
    /// <param name="min">Minimum.</param>
    /// <param name="max">Max.</param>
    /// <param name="excludeMin">Exclude minimum.</param>
    /// <param name="excludeMax">Exclude max.</param>
    private float getRandomNumberInRange(float min, float max, float excludeMin, float excludeMax)
    {
        // With an exclusion range covering all of min to max, this loop never ends. The bounds are
        // exclusive, so the values excludeMin and excludeMax themselves are accepted.
        float randomNumber = Random.Range(min, max);

        // Repeat the value generation until it is outside the exclusion range
        while (randomNumber > excludeMin && randomNumber < excludeMax)
        {
            randomNumber = Random.Range(min, max);
        }

        return randomNumber;
    }

    /// <summary>
    /// Gets or sets the number of armies to display.
    /// </summary>
    /// <value>The number of armies to display.</value>
    public int numberOfArmiesToDisplay
    {
        get
        {
            return numberOfArmiesShowing;
        }
        set
        {
            //if the value sent to the numberOfArmiesToDisplay is greater than the ACTUAL number of armies
            //then show the ACTUAL number of armies...
            //prevents animation from adding multiple armies at once.
            numberOfArmiesShowing = (value > numberOfArmies) ? numberOfArmies : value;
            updateLabel();
        }
    }

    /// <summary>
    /// Update the labelText
    /// </summary>
    private void updateLabel()
    {
        if (fortress != null)
        {
            // With animation on, the label shows the lagging display count. With it off, it shows
            // the real count. Either way, zero or fewer armies shows an empty label rather than
            // "0".
            if (FighterManager.instance.animationEnabled)
            {
                fortress.label.text = numberOfArmiesShowing.ToString();
                if (numberOfArmiesShowing < 1)
                {
                    fortress.label.text = string.Empty;
                }
            }
            else
            {
                fortress.label.text = numberOfArmies.ToString();
                if (numberOfArmies < 1)
                {
                    fortress.label.text = string.Empty;
                }
            }
        }

    }

    /// <summary>
    /// Gets the number of armies.
    /// </summary>
    /// <returns>The number of armies.</returns>
    public int getNumberOfArmies()
    {
        return numberOfArmies;
    }

    /// <summary>
    /// Sets the number of armies.
    /// </summary>
    /// <param name="newNumber">New number.</param>
    public void setNumberOfArmies(int newNumber)
    {
        numberOfArmies = newNumber;
        //update all numbers if contracting other wise expand animation is needed..
        numberOfArmiesToDisplay = newNumber;
        updateLabel();
    }

    //adds armies to the Territories
    /// <summary>
    /// Adds the armies to territory.
    /// </summary>
    /// <param name="additionalArmies">Additional armies.</param>
    public void addArmiesToTerritory(int additionalArmies)
    {
        // A gain leaves the shown count where it was, so a later animation can raise it. A loss
        // lowers the shown count at once, since the clamp in numberOfArmiesToDisplay would
        // otherwise keep showing more armies than exist.
        numberOfArmies += additionalArmies;

        //update negative display numbers
        if (additionalArmies < 0)
        {
            numberOfArmiesToDisplay = numberOfArmies;
        }

        if (GameManager.instance.currentMapState != null && GameManager.instance.currentMapState.isOnlineGame == false)
        {
            TerritoryManager.instance.updateMapState(GameManager.instance.currentMapState);
        }

        updateLabel();
    }

    /// <summary>
    /// gets the owner of this Territory
    /// </summary>
    public Player currentOwner
    {
        get
        {
            return owner;
        }
        set
        {
            //copy the original owner incase of conquering a planet,
            //so we can notify the other players
            Player oldOwner = owner;

            owner = value;

            // Any assignment, even null, makes the territory mesh, border and fortress base
            // visible, since Awake and instantiateLabels start them hidden.
            if (meshRenderer != null) meshRenderer.enabled = true;

            if (border != null)
            {
                border.gameObject.SetActive(true);
            }

            if (fortressBase != null) fortressBase.gameObject.SetActive(true);

            //don't change the material if the player doesn't own a planet
            if (owner != null && oldOwner != owner)
            {
                if (fortress != null)
                {
                    //handle changing the mesh of the fortress here

                    //first destroy the old fortress
                    Destroy(fortress.gameObject);
                }

                //if there isn't already a fortress do this step
                if (owner.playerColor.fortress != null)
                {
                    // This uses fortressBase's position, so fortressBase must already exist. Awake
                    // only creates it when FighterManager has a fortress base prefab.
                    fortress = Object.Instantiate(owner.playerColor.fortress, fortressBase.transform.position, fortressBase.transform.rotation);

                    fortress.transform.localScale *= TerritoryManager.instance.animationScale;

                    fortress.territory = this;

                    // A capture is announced only when the territory had a previous owner. The
                    // first assignment at setup posts no brief event.
                    if (oldOwner != null)
                    {
                        Dictionary<string, object> userInfo = new Dictionary<string, object>();
                        userInfo.Add(BriefManager.EVENT_TYPE, BriefEvent.conquerTerritory);
                        userInfo.Add("territoryName", name);
                        // The player is sent as an index into immutablePlayers rather than as the
                        // object. If the owner is not in that list, the index is -1.
                        userInfo.Add("player", GameManager.instance.immutablePlayers.IndexOf(owner));
                        NotificationCenter.DefaultCenter.PostNotification(this, BriefManager.BRIEF_EVENT, userInfo);

                    }

                    //clean old border/texture up
                    if (FighterManager.instance.animationEnabled)
                    {
                        StartCoroutine(transitionTerritoryColor());
                    }
                    else
                    {
                        // Without animation, the colours and continent outlines change at once.
                        // This mirrors what transitionTerritoryColor and raiseFortress do at the
                        // end, but without the messages, particles or sound.
                        fortress.transform.parent = transform;
                        fortress.setLabelText(name);
                        GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryMaterial;
                        border.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryOutlineMaterial;

                        // things that take place here will happen at the start of the true phase
                        if (TerritoryManager.instance.doesPlayerControlContinent(owner, TerritoryManager.instance.getContinentNameFromTerritory(this)))
                        {
                            fortressBase.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryOutlineMaterial;
                            foreach (var item in TerritoryManager.instance.getContinentFromTerritory(this).territories)
                            {
                                // Only territories on the same planet, meaning the same camera
                                // target, get their base recoloured. Territories of the same
                                // continent on other planets are left alone.
                                if (item.territory.cameraTarget == cameraTarget)
                                {
                                    item.territory.fortressBase.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryOutlineMaterial;
                                }
                            }

                        }
                        else
                        {
                            fortressBase.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryUnlitOutlineMaterial;
                            foreach (var item in TerritoryManager.instance.getContinentFromTerritory(this).territories)
                            {
                                // Unowned territories have no playerColor to take a material from,
                                // so they are skipped.
                                if ((item.territory.owner != null) && (item.territory.cameraTarget == cameraTarget))
                                {
                                    item.territory.fortressBase.GetComponent<Renderer>().sharedMaterial = item.territory.owner.playerColor.territoryUnlitOutlineMaterial;
                                }
                            }
                        }

                    }
                }
            }
            else if (owner == null) // the territory has just been cleared and is available
            {
                GetComponent<Renderer>().sharedMaterial = PlayerColor.clearMaterial;
                border.GetComponent<Renderer>().sharedMaterial = PlayerColor.clearMaterial;
            }

            updateLabel();

            //check for defeat conditions and notify
            if (owner != null && oldOwner != null)
            {
                GameManager.instance.checkForDefeat(oldOwner);
            }

            TerritoryManager.instance.updateConnectorLineColors();


        }
    }

    /// <summary>
    /// Raises the fortress, for use in animating the first appearance of the fortress from the territory.
    /// </summary>
    /// <returns>The fortress.</returns>
    IEnumerator raiseFortress()
    {

        fortress.territoryNameLabel.text = string.Empty;

        //create some default position variables
        Vector3 fortressStartPosition = fortress.transform.localPosition;

        //Create the variables for the new position
        float overTime = 0.5f;
        float startTime = Time.time;
        float percentComplete = ((Time.time - startTime) / overTime);

        //Sound: fortress build sfx
        SoundManager.PlaySFX(fortress.gameObject, "buildFortress");

        // If animation is turned off mid-raise, the loop stops and the snap below places the
        // fortress at its final position.
        while (Time.time < startTime + overTime && FighterManager.instance.animationEnabled)
        {
            percentComplete = ((Time.time - startTime) / overTime);

            //Move from the fortress to the Surface of the planet
            fortress.transform.localPosition = (Vector3.Lerp(fortressStartPosition, Vector3.zero, percentComplete));

            yield return 0;
        }

        // Snapping to zero covers the last frame, where percentComplete would stay below 1.
        fortress.transform.localPosition = Vector3.zero;
        //can now color this as not a prefab..
        fortress.setLabelText(name);
        fortress.fadeLabelText(1.0f, 1.0f, 0.5f); // fade text quickly... in 0.5 seconds
        // The fortress is parented to fortressBase during the transition. Moving it back to the
        // territory after the raise keeps it when the base is later recoloured or hidden.
        fortress.transform.parent = transform;

    }

    /// <summary>
    /// Animates the territory color.
    /// Currently this transitions the current map terrain
    /// to a transparent color so you can see the transitioning material,
    /// then transitions the material to the new players color.
    /// </summary>
    /// <returns>The territory color.</returns>
    IEnumerator transitionTerritoryColor()
    {

        //if this territory is already transitioning then let other script calls cascade
        //this allows for multiple attacks leaving one territory and the winner can then
        //dominate all near by territories at the same time.
        while (transitionTerritoryMutex == true)
        {
            yield return 0;
        }

        fortress.territoryNameLabel.text = string.Empty;

        fortress.transform.parent = fortressBase.transform;
        fortress.transform.localPosition = new Vector3(0.0f, 0.0f, -2.0f);

        // Set only after the wait loop, so a waiting call never takes the flag while another
        // transition still holds it. It is cleared only at the very end, so an interrupted
        // coroutine leaves later transitions waiting.
        transitionTerritoryMutex = true;
        territoryTransitionComplete = false;
        //clean the old color up

        dissolveOnTransition.enabled = true;

        //now assign the transitioning material
        if (GetComponent<Renderer>().sharedMaterial != null)
            TerritoryManager.instance.territoryTransition.color = GetComponent<Renderer>().sharedMaterial.color;

        GetComponent<Renderer>().sharedMaterial = TerritoryManager.instance.territoryTransition;


        //Create the variables for the new color
        float overTime = FighterManager.instance.transitionTime / 2;
        float startTime = Time.time;
        float percentComplete = ((Time.time - startTime) / overTime);
        Color newColor = new Color(GetComponent<Renderer>().sharedMaterial.color.r, GetComponent<Renderer>().sharedMaterial.color.g,
                            GetComponent<Renderer>().sharedMaterial.color.b, GetComponent<Renderer>().sharedMaterial.color.a);


        //color the planet with no alpha... 
        while (Time.time < startTime + overTime)
        {
            percentComplete = ((Time.time - startTime) / overTime);
            //Set's the current max alpha for the Planets Material
            if (newColor.a < percentComplete)
                newColor.a = percentComplete;

            GetComponent<Renderer>().sharedMaterial.color = newColor;

            yield return 0;
        }

        border.GetComponent<Renderer>().sharedMaterial = TerritoryManager.instance.outlineTransition;
        // fortressBase is used here before the null check below, so the check does not guard this
        // line.
        fortressBase.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryMaterial;

        //Only show when the planet color has finished..
        if (fortressBase != null)
        {

            string continentName = TerritoryManager.instance.getContinentNameFromTerritory(this);
            // things that take place here will happen at the start of the true phase
            if (TerritoryManager.instance.doesPlayerControlContinent(owner, continentName))
            {
                // The last conquest ends the game before its colour has changed: the winner's messages stay.
                if (GameManager.instance.currentMode != GameMode.postGame)
                {
                    GameManager.instance.setStatusMessage(GameManager.instance.currentPlayersTurn.friendlyName + " captured: " + continentName);

                    // show the floating text informing the user how many bonus armies he/she is receiving
                    UIManager.instance.hudAttributes.showCenterMessage(string.Format("Continent Bonus: {0}", TerritoryManager.instance.getContinentFromTerritory(this).bonusAmount), 2f);
                }

                fortressBase.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryOutlineMaterial;
                foreach (var item in TerritoryManager.instance.getContinentFromTerritory(this).territories)
                {
                    if (item.territory.cameraTarget == cameraTarget)
                    {
                        item.territory.fortressBase.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryOutlineMaterial;
                        Quaternion doodadRotation = Quaternion.LookRotation(item.territory.fortressBase.transform.up, item.territory.fortressBase.transform.forward);

                        //start particle for continent control
                        ParticleSystemModifier particles = FighterManager.instance.getNextContinentDoodad();
                        particles.transform.position = item.territory.fortressBase.transform.position;
                        particles.transform.rotation = doodadRotation;
                        particles.transform.parent = transform;
                        particles.setColor(item.territory.owner.playerColor.color);
                        particles.play();

                    }
                }

                // new player alert...
                if (owner.isHuman && owner.isRemote == false)
                {
                    TutorialManager.instance.showTutorial("continentControl");
                }

                //Sound: control sfx
                SoundManager.PlaySFX(ApplicationManager.instance.cameraRig.targetCamera.gameObject, "spell");
            }
            else
            {
                fortressBase.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryMaterial;
                foreach (var item in TerritoryManager.instance.getContinentFromTerritory(this).territories)
                {
                    if ((item.territory.owner != null) && (item.territory.cameraTarget == cameraTarget))
                    {
                        item.territory.fortressBase.GetComponent<Renderer>().sharedMaterial = item.territory.owner.playerColor.territoryUnlitOutlineMaterial;
                    }
                }
            }

        }



        // Waits for the dissolve to finish before the fortress rises and the colour fades back.
        yield return StartCoroutine(dissolveOnTransition.startTransition(GetComponent<Renderer>().sharedMaterial.color, owner.playerColor.color, this));

        //allow the fortress to Raise from the surface afterwards
        StartCoroutine(raiseFortress());

        //assign the new color that we are making the transition towards..
        TerritoryManager.instance.territoryTransition.color = owner.playerColor.territoryMaterial.color;

        GetComponent<Renderer>().sharedMaterial = TerritoryManager.instance.territoryTransition;

        //gracefully fade back to the original material (the planetary terrain)
        Color oldColor = new Color(owner.playerColor.territoryMaterial.color.r, owner.playerColor.territoryMaterial.color.g,
                            owner.playerColor.territoryMaterial.color.b, owner.playerColor.territoryMaterial.color.a);

        newColor = TerritoryManager.instance.territoryTransition.color;

        startTime = Time.time;
        // This loop ends early if animation is turned off partway. The final material assignments
        // below still run, so the territory always ends in the owner's colours.
        while (Time.time < startTime + overTime && FighterManager.instance.animationEnabled)
        {
            percentComplete = ((Time.time - startTime) / overTime);
            // Alpha falls linearly from 1 and stops at the owner material's alpha. If that alpha
            // is 0.4, the fade stops at 60 percent of overTime.
            newColor.a = 1.0f - percentComplete;


            //Move the alpha down until it the same is the of the Planets alpha
            if (newColor.a > oldColor.a)
            {
                GetComponent<Renderer>().sharedMaterial.color = newColor;

            }
            else
            {
                //Clean up due to Coroutiny Animation
                newColor.a = oldColor.a;
                GetComponent<Renderer>().sharedMaterial.color = newColor;
                break;
            }

            yield return 0;
        }

        TerritoryManager.instance.outlineTransition.color = owner.playerColor.territoryOutlineMaterial.color;


        GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryMaterial;
        border.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryOutlineMaterial;

        //things that take place here will happen at the end of the false phase
        border.GetComponent<Renderer>().sharedMaterial = owner.playerColor.territoryOutlineMaterial;

        dissolveOnTransition.enabled = false;
        territoryTransitionComplete = true;
        transitionTerritoryMutex = false;
    }

    /// <summary>
    /// Sets the territory active.
    /// </summary>
    /// <param name="isActive">Is active.</param>
    public void setSelected(bool isActive)
    {
        // All highlights are cleared first, so at most one territory stays selected.
        TerritoryManager.instance.setAllTerritoriesHighlightStatus(false);
        if (isActive == true)
        {
            setHighlighted(true, true);
        }
        else
        {
            setHighlighted(false, true);
        }
    }

    /// <summary>
    /// Gets the center point.
    /// </summary>
    /// <returns>The center point.</returns>
    public Vector3 getCenterPoint()
    {
        return centerPoint.position;
    }

    /// <summary>
    /// Highlight territory with a color, and shows which player attacks which territory.
    /// </summary>
    /// <param name="isHighlighted"></param>
    public void setHighlighted(bool isHighlighted, bool shouldShowStatus = true)
    {
    }



    /// <summary>
    /// Gets the camera target in parents.
    /// </summary>
    private void getCameraTargetInParents()
    {
        // The CameraTarget on this object wins. Otherwise the nearest ancestor that has one is
        // used.
        CameraTarget ct = GetComponent<CameraTarget>();
        if (ct != null)
        {
            cameraTarget = ct;
            return;
        }

        Transform parent = this.transform.parent;
        while (parent != null)
        {
            ct = parent.GetComponent<CameraTarget>();
            if (ct != null)
            {
                cameraTarget = ct;
                return;
            }
            parent = parent.transform.parent;
        }

        Debug.LogError("Error, Territory planet does not have camera target script!!!! " + this.name);
    }

    void OnDestroy()
    {
        TerritoryManager.instance.removeTerritory(this);
    }

    /// <summary>
    /// Runs in the editor, so cameraTarget is filled in before Awake needs it at play time.
    /// </summary>
    void OnValidate()
    {
        getCameraTargetInParents();
        var tm = GameObject.FindObjectOfType<TerritoryManager>();
        if (tm != null) tm.OnValidate();
    }

    #endregion Methods

}


public class TerritoryLabel : MonoBehaviour
{
    public TextMesh textField;
}
