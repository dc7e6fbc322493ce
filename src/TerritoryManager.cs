/// <summary>
/// Manages all the behavior having to do with ownership and state of territories
/// </summary>
using UnityEngine;
using Opencoding.Console;
using System.Collections;
using System.Collections.Generic;
using Parse;
using System;
using System.Linq;
using Vectrosity;

/// <summary>
/// Singleton MonoBehaviour that holds the galaxy map as an array of continents, each listing its
/// territories and their neighbor arrays, and answers ownership, adjacency, highlighting and
/// reinforcement queries by walking that array. Almost every query is a linear scan over continents
/// and then territories, so a territory's position in the array decides which match wins when
/// several exist.
/// </summary>
public class TerritoryManager : MonoBehaviour
{

	//List of Territories that are currently attackable, based on the last attack
	private List<Territory> attackableNeighbors;
    public ParseInitializeBehaviour parseIntiializer;
    public Material territoryTransitionMaterial;
    public Material OutlineTransitionMaterial;
    public float populateTerritoriesDelay;
	public DissolveOnTransition dissolveOnTransition;
	public float fortressHeight = 3f;

	public float transitionTime = 1.5f;
	public float animationScale = 1f;

    public OrbitConnectionManager orbitConnectionManager;

	private CampaignLevelManager campaignManager;

    /// <summary>
    /// Assigned in Awake; a second TerritoryManager destroys its own GameObject, so this always
    /// refers to the first instance that woke.
    /// </summary>
    public static TerritoryManager instance { get; private set;}

	private float highlightScale;
	private float defaultScale;
    public ContinentData continentCurrentlyHightlighted;

    /// <summary>
    /// Every connector line built in Start is added here, both straight lines and arcs.
    /// </summary>
    private List<VectorLine> territoryConnectorLines;

    public Texture connectorLineTexture;
    public float connectorLineWidth = 4f;
    /// <summary>
    /// Number of points in each straight connector line and the point capacity given to arcs;
    /// updateConnectorLineColors also produces one fewer color than this count.
    /// </summary>
    public int connectorLineResolution = 50;

    /// <summary>
    /// Per-instance copies of the transition materials made in Awake, so changing their properties
    /// does not change the shared material assets.
    /// </summary>
    public Material territoryTransition{ get; set;}
    public Material outlineTransition{ get; set;}

    private int startIndex;
    private int endIndex;
    
    /// <summary>
    /// Runs before Start, so instance and territoryConnectorLines already exist when Start builds
    /// the lines.
    /// </summary>
    void Awake()
    {
        // Keeps the existing singleton; the duplicate is destroyed and returns before it can
        // overwrite instance or make its own material copies.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }

        instance = this;

        territoryTransition = UnityEngine.Object.Instantiate(territoryTransitionMaterial);
        outlineTransition = UnityEngine.Object.Instantiate(OutlineTransitionMaterial);

        territoryConnectorLines = new List<VectorLine>();
    }

    /// <summary>
    /// Builds one Vectrosity line for each NeighborConnector. Connectors between different camera
    /// targets get a straight line; connectors on the same camera target get an arc around that
    /// target. Lines start inactive and only show once updateConnectorLineColors finds owners on
    /// both ends.
    /// </summary>
    void Start()
    {
        attackableNeighbors = new List<Territory>();

        GameObject lineContainer = new GameObject("ConnectorLines");

        VectorLine line = null;

        // Height that arcs float above the camera target's surface: with the default
        // fortressHeight of 3 this is 2, and any fortressHeight below 1 gives 0.
        float baseHeight = fortressHeight >= 1.0f ? fortressHeight - 1.0f : 0.0f;

        foreach(var continent in continents)
        {
            if(continent.territoryConnectorsToDraw != null)
            {
                foreach(var territoryConnect in continent.territoryConnectorsToDraw)
                {
                    // Territories on different camera targets are joined by a straight segment
                    // through space.
                    if(territoryConnect.territory1.cameraTarget != territoryConnect.territory2.cameraTarget)
                    {
                        var startPoint = territoryConnect.territory1.getCenterPoint();

                        var endPoint = territoryConnect.territory2.getCenterPoint();
                        List<Vector3> linePoints = new List<Vector3>();
                        Vector3 lineWorldPoint = Vector3.zero;

                        // With a resolution of 50, i runs from 0 to 48 and gives 49 points at
                        // fractions 0, 0.02 … 0.96 of the way; the exact end point is then
                        // appended, making 50 points.
                        for(int i = 0; i < connectorLineResolution - 1; i++)
                        {
                            lineWorldPoint = Vector3.Lerp(startPoint, endPoint, (float)i / (float)connectorLineResolution);

                            linePoints.Add(lineWorldPoint);
                        }

                        linePoints.Add(territoryConnect.territory2.getCenterPoint());
                    
                        line = new VectorLine("straightLine", linePoints, connectorLineTexture, connectorLineWidth, LineType.Continuous);
                        line.texture = connectorLineTexture;
                        line.layer = LayerMask.NameToLayer("Default");
                                
                        line.Draw3DAuto();
                    }
                    else
                    {
                        var startPoint = territoryConnect.territory1.getCenterPoint();
                        var endPoint = territoryConnect.territory2.getCenterPoint();
                        // The arc is centered on the shared camera target's position, so both ends
                        // are projected onto a circle of radius equal to the target's radius plus
                        // baseHeight.
                        var originPoint = territoryConnect.territory1.cameraTarget.transform.position;


                        line = drawArc(startPoint, endPoint, originPoint, territoryConnect.territory1.cameraTarget.radius + baseHeight, connectorLineWidth, connectorLineResolution, connectorLineTexture);
                    }

                    // The container is parented once, to the camera target of the first connector
                    // processed, and every line after that draws relative to this same transform.
                    if(lineContainer.transform.parent == null)
                        lineContainer.transform.parent = territoryConnect.territory1.cameraTarget.transform;

                    line.drawTransform = lineContainer.transform;

                    // Hidden until updateConnectorLineColors sees that both territories have an
                    // owner.
                    line.active = false;

                    territoryConnectorLines.Add(line);

                    // The connector keeps its line so colors can later be updated per connector
                    // without searching territoryConnectorLines.
                    territoryConnect.vectorLine = line;
                }
            }
        }
    }

    /// <summary>
    /// Builds an arc around origin from the direction of startPoint to the direction of endPoint,
    /// lying in the plane that the two directions span. The start and end directions must not be
    /// parallel, because their cross product is then zero and gives no plane for the arc.
    /// </summary>
    private VectorLine drawArc(Vector3 startPoint, Vector3 endPoint, Vector3 origin, float originRadius, float lineWidth, int lineResolution, Texture lineTexture = null)
    {
        // The list is created empty with lineResolution as its capacity; MakeArc fills in the
        // points.
        VectorLine line = new VectorLine("Arc", new List<Vector3>(lineResolution), lineTexture, lineWidth, LineType.Continuous);

        Vector3 startDirection = startPoint - origin;
        Vector3 endDirection = endPoint - origin;

        // The plane normal; its sign follows the order of the two directions, so the arc runs from
        // start toward end around it.
        Vector3 normal = Vector3.Cross(startDirection,endDirection); 

        normal = normal.normalized;

        // Transform centered at origin and aligned with the arc's plane, used only to find a
        // reference point on the circle.
        Matrix4x4 startTrans = Matrix4x4.TRS (origin, Quaternion.LookRotation(-normal, normal), Vector3.one);

		// Point at local (0, originRadius, 0) transformed into world space; its direction from
		// origin is the zero angle that the start angle is measured from.
		Vector3 circle = startTrans.MultiplyPoint3x4(new Vector3(Mathf.Sin(0) * originRadius,Mathf.Cos(0) * originRadius, 0.0f));

		Vector3 distance =  circle - origin;

		// Vector3.Angle is unsigned and at most 180, so the arc always takes the shorter way from
		// start to end.
		float angle = Vector3.Angle(startDirection, endDirection);
  
		float startAngle = 0;
     
        // Signed angle, around the normal, from the reference direction to the start direction,
        // giving where on the circle MakeArc begins.
        startAngle = GameObjectExtensions.AngleSigned(distance, startDirection, normal);

        line.MakeArc(origin, normal, originRadius, originRadius, startAngle, startAngle + angle);

        line.layer = LayerMask.NameToLayer("Default");

        line.Draw3DAuto();

        // Puts the arc into the "ConnectorLines" sorting layer; straight connector lines do not
        // get this setting.
        line.gameObject.GetComponent<MeshRenderer>().sortingLayerName = "ConnectorLines";

        return line;
    }

    /// <summary>
    /// Recolors every connector as a gradient from territory1's owner color to territory2's owner
    /// color. It shows lines whose ends both have an owner and hides the rest. It should be called
    /// after ownership changes, because Start leaves all lines hidden.
    /// </summary>
    public void updateConnectorLineColors()
    {
        List<Color32> colors = new List<Color32>();

        foreach(var continent in continents)
        {
            if(continent.territoryConnectorsToDraw != null)
            {
                foreach(var connect in continent.territoryConnectorsToDraw)
                {
                    if(connect.territory1.currentOwner != null && connect.vectorLine != null && connect.territory2.currentOwner != null)
                    {
                        // One list is reused for every connector, which works because SetColors
                        // gets the whole list each time.
                        colors.Clear();

                        // Produces resolution − 1 colors, 49 for a resolution of 50, which is one
                        // per segment of a 50-point straight line; the blend goes from 0 up to
                        // 0.96, not quite reaching the second owner's color.
                        for(int i = 0; i < connectorLineResolution - 1; i++)
                        {
                            colors.Add(Color.Lerp(connect.territory1.currentOwner.playerColor.color, connect.territory2.currentOwner.playerColor.color, (float)i / (float)connectorLineResolution));
                        }

                        connect.vectorLine.active = true;

                        connect.vectorLine.SetColors(colors);
                    }
                    else if(connect.vectorLine != null)
                    {
                        connect.vectorLine.active = false;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Returns an array of Territories adjacent to the passed in Territory
	/// </summary>
	/// <param name="territory">Territory to get the adjacent ones from</param>
	/// <returns>Array of Territories</returns>
	public Territory[] getNeighbors(Territory territory)
	{
		// Stays null when the territory is not found; if the territory appears more than once, the
		// last match wins because the loops do not stop early.
		Territory[] neighbors = null;
		
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(terrData.territory == territory)
				{
					neighbors = terrData.neighbors;
				}
			}
		}
		
		return neighbors;
	}
	
	/// <summary>
	/// Returns all territories in the galaxy
	/// </summary>
	/// <returns>Territories in the galaxy</returns>
	public Territory[] getAllTerritories()
	{
		// Order follows the continents array and then each continent's territory array.
		List<Territory> terrs = new List<Territory>();
		
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				terrs.Add (terrData.territory);
			}
		}
		
		return terrs.ToArray();
	}

    /// <summary>
    /// Adds territoryToAdd to the front of targetTerritory's neighbor array unless it is already
    /// there. The link goes one way only; the reverse link needs a separate call.
    /// </summary>
    public void addNeighborToTerritory(Territory targetTerritory, Territory territoryToAdd)
    {
        // Built before the search so the new neighbor comes first in the array and the existing
        // ones follow it.
        List<Territory> neighbors = new List<Territory>();
        neighbors.Add(territoryToAdd);

        foreach(ContinentData continent in continents)
        {
            foreach(TerritoryData terrData in continent.territories)
            {
                if(terrData.territory == targetTerritory)
                {
                    bool hasNeighbor = false;

                    if(terrData.neighbors != null && terrData.neighbors.Length > 0)
                    {
                        foreach(Territory terr in terrData.neighbors)
                        {
                            if(terr == territoryToAdd)
                            {
                                hasNeighbor = true;

                                break;
                            }
                        }
                    }

                    if(!hasNeighbor)
                    {
                        if(terrData.neighbors != null)
                        {
                            // A null neighbor array is treated as empty, leaving just the new
                            // neighbor.
                            neighbors.AddRange(terrData.neighbors);
                        }

                        terrData.neighbors = neighbors.ToArray();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Rebuilds targetTerritory's neighbor array without territoryToRemove. List.Remove drops only
    /// the first occurrence, so a duplicate entry would survive.
    /// </summary>
    public void removeNeighborFromTerritory(Territory targetTerritory, Territory territoryToRemove)
    {
        List<Territory> neighbors = new List<Territory>();

        foreach(ContinentData continent in continents)
        {
            foreach(TerritoryData terrData in continent.territories)
            {
                if(terrData.territory == targetTerritory)
                {
                    neighbors.AddRange(terrData.neighbors);

                    neighbors.Remove(territoryToRemove);

                    terrData.neighbors = neighbors.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Removes a territory from the map. It first strips it from the neighbor arrays of the
    /// territories it lists as neighbors, then drops its TerritoryData. Territories that link to it
    /// one-way without being in its own list keep their reference.
    /// </summary>
    public void removeTerritory(Territory territoryToRemove)
    {
        if(territoryToRemove == null)
            return;

        Territory[] neighbors = getNeighbors(territoryToRemove);

        if(neighbors != null)
        {
            foreach(var neighbor in neighbors)
            {
                removeNeighborFromTerritory(neighbor, territoryToRemove);
            }
        }
            
        // Continents are rebuilt instead of edited in place, so that any continent left with no
        // territories can be dropped.
        List<ContinentData> newContinentData = new List<ContinentData>();
        List<TerritoryData> newTerritoryData = new List<TerritoryData>();

        foreach(var continent in continents)
        {
            // One list is reused for each continent; ToArray copies it before it is cleared for
            // the next continent.
            newTerritoryData.Clear();

            foreach(var terrData in continent.territories)
            {
                if(terrData.territory != territoryToRemove)
                {
                    newTerritoryData.Add(terrData);
                }
            }

            if (newTerritoryData.Count > 0)
            {
                continent.territories = newTerritoryData.ToArray();
                newContinentData.Add(continent);
            }
        }

        // Replaces the array reference, so callers holding the old continents array still see the
        // removed territory.
        continents = newContinentData.ToArray();
    }

	/// <summary>
	/// Adds the given territory's neighbors to the attackable territory list
	/// </summary>
	/// <param name="territory">Territory to add neighbors of</param>
	public void addAtttackableNeighbors(Territory territory)
	{
		// Adds to the existing list without clearing it or removing duplicates, so neighbors of
		// several territories can pile up until clearAttackableNeighbors is called.
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(terrData.territory == territory)
				{
					attackableNeighbors.AddRange(terrData.neighbors);
				}
			}
		}
	}
	
	/// <summary>
	/// Checks if the player can attack the given territory
	/// </summary>
	/// <returns><c>true</c> if you can attack territory the specified territory; otherwise, <c>false</c>.</returns>
	/// <param name="territory">Territory.</param>
	public bool canAttackTerritory(Territory territory)
	{
		// An empty list means no attack has restricted the choice yet, so any territory is
		// allowed.
		if(attackableNeighbors.Count == 0 || attackableNeighbors.Contains(territory))
		{
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Clears the list of attackable neighbors
	/// </summary>
	public void clearAttackableNeighbors()
	{
		attackableNeighbors.Clear();
	}
	
	/// <summary>
	/// Checks if a player controls the planet that the passed in territory resides on.
	/// </summary>
	/// <returns><c>true</c>, if all the continents on the territory's planet are controlled by the passed in player, <c>false</c> otherwise.</returns>
	public bool doesPlayerControlPlanet(Player player, Territory territory, Territory skipTerritory = null)
	{
		// Starts true, so a territory whose camera target matches no continent counts as a
		// controlled planet.
		bool territoryControlsPlanet = true;
		
		foreach(ContinentData continent in continents)
		{
			// A continent's planet is taken from the camera target of its first territory;
			// continents with no territories are skipped.
			if(continent.territories.Length > 0 && continent.territories[0].territory.cameraTarget == territory.cameraTarget)
			{
				// skipTerritory is passed through so that one territory can be left out of the
				// ownership check on every continent of the planet.
				if(!doesPlayerControlContinent(player, continent.name, skipTerritory))
				{
					territoryControlsPlanet = false;
				}
			}
		}
		
		return territoryControlsPlanet;
	}

    /// <summary>
    /// Returns a list of all the territories grouped with the same continent
    /// <param name="continent"></param>
    /// <return>List of territories contained on the same continent</return>
    /// </summary>
    public List<Territory> getTerritoriesInContinent(ContinentData continent)
    {
        // A null continent gives an empty list, not null.
        var territories = new List<Territory>();

        if(continent != null)
        {
            foreach(var territoryData in continent.territories)
            {
                territories.Add(territoryData.territory);
            }
        }

        return territories;
    }

    /// <summary>
    /// Returns a list of all the territories grounded to the same camera target
    /// <param name="cameraTarget"></param>
    /// <return>List of all territories contained on camera target</return>
    /// </summary>
    public List<Territory> getTerritoriesInCameraTarget(CameraTarget cameraTarget)
    {
        var territories = new List<Territory>();

        if(cameraTarget != null)
        {
            foreach(var continent in continents)
            {
                foreach(var territoryData in continent.territories)
                {
                    // Membership is decided by each territory's own cameraTarget, not by its
                    // continent, so one continent could add territories from more than one target.
                    if(territoryData.territory.cameraTarget == cameraTarget)
                    {
                        territories.Add(territoryData.territory);
                    }
                }
            }
        }

        return territories;
    }

	/// <summary>
	/// Checks if a player controls the continent that the passed in territory resides on.
	/// </summary>
	/// <returns><c>true</c>, if all the Territories in the given continent are owned by the passed in player, <c>false</c> otherwise.</returns>
	public bool doesPlayerControlContinent(Player player, string continentName, Territory skipTerritory = null)
	{
		// Stays false when no continent has this name; a continent that is found but has no
		// territories gives true.
		bool territoryControlsContinent = false;
		
		foreach(ContinentData continent in continents)
		{
			if(continent.name == continentName)
			{
				territoryControlsContinent = true;
				
				foreach(TerritoryData terrData in continent.territories)
				{
                    // When skipTerritory is given, that territory's owner is ignored, so the
                    // question becomes whether the player owns everything else. For example, with
                    // A, B and C, where B is skipped and A and C belong to the player, the result
                    // is true.
                    if(skipTerritory != null)
                    {
    					if(terrData.territory != skipTerritory && terrData.territory.currentOwner != player)
    					{
    						territoryControlsContinent = false;
    						
    						break;
    					}
                    }
                    else if(terrData.territory.currentOwner != player)
                    {
                        territoryControlsContinent = false;

                        break;
                    }
				}
				
				// Only the first continent with a matching name is checked.
				break;
			}
		}
		
		return territoryControlsContinent;
	}
	
    /// <summary>
    /// Returns an empty string when the territory is in no continent; if it appears more than once,
    /// the last continent wins.
    /// </summary>
    public string getContinentNameFromTerritory(Territory territory)
    {
        string continentName = string.Empty;

        foreach(var continent in continents)
        {
            foreach(var terrData in continent.territories)
            {
                if(terrData.territory == territory)
                {
                    continentName = continent.name;
                }
            }
        }

        return continentName;
    }

    /// <summary>
    /// Same search as getContinentNameFromTerritory, but it returns the ContinentData itself, or
    /// null when the territory is not found.
    /// </summary>
    public ContinentData getContinentFromTerritory(Territory territory)
    {
        ContinentData continentData = null;

        foreach(var continent in continents)
        {
            foreach(var terrData in continent.territories)
            {
                if(terrData.territory == territory)
                {
                    continentData = continent;
                }
            }
        }

        return continentData;
    }

    /// <summary>
    /// Returns the territory count of the continent with the most territories in it
    /// </summary>
    /// <returns>The continet most territories count.</returns>
    public int getContinetMostTerritoriesCount ()
    {
        // Stays 0 when there are no continents.
        int count = 0;

        foreach(var continent in continents)
        {
            if(continent.territories.Length > count)
            {
                count = continent.territories.Length;
            }
        }

        return count;
    }

	/// <summary>
	/// Highlights the territory's continent, but only when that territory is on the planet the
	/// camera rig currently orbits. A territory found in no continent gives null, which clears the
	/// highlight if one is active.
	/// </summary>
	public void setContinentHighlightedFromTerritory(Territory territory)
	{
		if(territory != null && territory.cameraTarget == ApplicationManager.instance.cameraRig.orbitTarget)
		{
            ContinentData continentToHighlight = null;

            foreach(ContinentData continent in continents)
            {
                foreach(TerritoryData terrData in continent.territories)
                {
                    if(terrData.territory == territory)
                    {
                        continentToHighlight = continent;

                        // This leaves only the inner loop; the outer loop keeps going, so a later
                        // continent holding the same territory would still replace this result.
                        break;
                    }
                }
            }

            // The comparison uses continentCurrentlyHightlighted, which changeContinents only
            // updates after it finishes.
            if(continentCurrentlyHightlighted != continentToHighlight)
            {
                highlightContinent(continentToHighlight, territory);
            }
        }
    }

    /// <summary>
    /// Highlights a continent by name. An empty or null name, or a name that matches no continent,
    /// ends up calling highlightContinent with null, which clears the HUD text and unhighlights
    /// every continent.
    /// </summary>
    public void setContinentHighlighted(string continentName)
    {
        if(!string.IsNullOrEmpty(continentName))
        {
            ContinentData continentToHighlight = null;

            foreach(var continent in continents)
            {
                if(continent.name == continentName)
                {
                    continentToHighlight = continent;

                    break;
                }
            }

            if(continentCurrentlyHightlighted != continentToHighlight)
            {
                highlightContinent(continentToHighlight, null);
            }
        }
        else
        {
            // Cleared right away so that the next non-empty name is never treated as already
            // highlighted.
            continentCurrentlyHightlighted = null;
            highlightContinent(null);
        }
    }

    public void disableTerritoryLabels()
    {
        foreach(var continent in continents)
        {
            foreach(var terrData in continent.territories)
            {
                terrData.territory.fortress.setLabelText(string.Empty);
            }
        }
    }

    /// <summary>
    /// Shows name labels only on the given continent and blanks them everywhere else.
    /// </summary>
    public void setContinentLabelsOn(ContinentData continentToHighlight)
    {
        foreach(var continent in continents)
        {
            if(continent == continentToHighlight)
            {
                foreach(var terrData in continent.territories)
                {
                    // Only labels that are currently blank are set and faded, so labels already
                    // showing do not restart their fade.
                    if(terrData.territory.fortress.territoryNameLabel.text == string.Empty)
                    {
                        terrData.territory.fortress.setLabelText(terrData.territory.name);
                        terrData.territory.fortress.fadeLabelText(0.5f, 1f, 0f);
                    }
                }
            }
            else
            {
                foreach(var terrData in continent.territories)
                {
                    terrData.territory.fortress.setLabelText(string.Empty);
                }
            }
        }
    }

    /// <summary>
    /// A null continent is ignored here, unlike the string overload, so this overload never clears
    /// the highlight.
    /// </summary>
    public void setContinentHighlighted(ContinentData continentToHighlight, Territory originTerritory = null)
    {
        if(continentToHighlight != null && continentCurrentlyHightlighted != continentToHighlight)
        {
            highlightContinent(continentToHighlight, originTerritory);
        }
    }

    /// <summary>
    /// Updates the HUD continent name and bonus text and then starts the changeContinents
    /// coroutine, which restyles the territories over several frames. Nothing happens during the
    /// loading screen or post-game, including clearing.
    /// </summary>
    private void highlightContinent(ContinentData continent, Territory originTerritory = null)
    {
        if(GameManager.instance.currentMode != GameMode.loadingScreen && GameManager.instance.currentMode != GameMode.postGame)
        {
            if(continent != null)
            {
                UIManager.instance.hudAttributes.continentName.gameObject.SetActive(true);
                UIManager.instance.hudAttributes.bonusText.gameObject.SetActive(true);
                
                // Blanked first so that typeOutText types the new name onto an empty field.
                UIManager.instance.hudAttributes.continentName.text = string.Empty;
                UIManager.instance.hudAttributes.continentName.typeOutText(continent.name);
                UIManager.instance.hudAttributes.bonusText.text = string.Empty;
                UIManager.instance.hudAttributes.bonusText.typeOutText("Bonus: " + continent.bonusAmount);

                StartCoroutine(changeContinents(continent, originTerritory));
            }
            else
            {
                UIManager.instance.hudAttributes.continentName.text = string.Empty;
                UIManager.instance.hudAttributes.bonusText.text = string.Empty;

                StartCoroutine(changeContinents(continent, originTerritory));
            }
        }
    }

    /// <summary>
    /// Coroutine that gives highlighted outline materials and labels to the chosen continent and
    /// unlit materials with blank labels to all the others. Work is spread across frames, and
    /// continentCurrentlyHightlighted is only updated once every continent has been processed.
    /// </summary>
    IEnumerator changeContinents(ContinentData continentToHighlight, Territory originTerritory)
    {
        int count = 0;
        // Yield threshold: the coroutine waits a frame once more than 50 counted territories have
        // been processed.
        int numberToProccessPerFrame = 50;

        foreach(var continent in continents)
        {
            if(continent == continentToHighlight) // highlight this continent only
            {
                foreach(var territoryData in continent.territories)
                {
                    if(territoryData.territory.currentOwner != null)
                    {
                        territoryData.territory.border.sharedMaterial = territoryData.territory.currentOwner.playerColor.territoryOutlineMaterial;

                        territoryData.territory.setHighlighted(true, false);
                    }
                    else if(CampaignLevelManager.instance != null)
                    {
                        territoryData.territory.border.sharedMaterial = GameManager.instance.neutralPlayer.playerColor.territoryOutlineMaterial;

                        territoryData.territory.setHighlighted(true, false);
                    }

                    territoryData.territory.fortress.setLabelText(territoryData.territory.name);
                    territoryData.territory.fortress.fadeLabelText(1f, 1f, 0.15f);

                    // Only territories at their default scale count toward the frame budget here,
                    // while the other branch counts only those that are not at default scale, so
                    // territories are not all weighted the same.
                    if(territoryData.territory.transform.localScale == territoryData.territory.defaultScale)
                    {
                        count++;
                    }

                    if(count > numberToProccessPerFrame)
                    {
                        count = 0;

                        yield return 0;
                    }
                }
            }
            else // unhighlight every other continent
            {
                foreach(var territoryData in continent.territories)
                {
                    if(territoryData.territory.currentOwner != null)
                    {
                        territoryData.territory.border.sharedMaterial = territoryData.territory.currentOwner.playerColor.territoryUnlitOutlineMaterial;

                        territoryData.territory.setHighlighted(false, false);
                    }
                    else if(CampaignLevelManager.instance != null)
                    {
                        territoryData.territory.border.sharedMaterial = GameManager.instance.neutralPlayer.playerColor.territoryOutlineMaterial;

                        territoryData.territory.setHighlighted(false, false);
                    }

                    // Checked for null only here; the highlight branch above assumes every
                    // territory has a fortress.
                    if(territoryData.territory.fortress != null)
                    {
                        territoryData.territory.fortress.setLabelText(string.Empty);
                    }

                    if(territoryData.territory.transform.localScale != territoryData.territory.defaultScale)
                    {
                        count++;
                    }

                    if(count > numberToProccessPerFrame)
                    {
                        count = 0;

                        yield return 0;
                    }
                }
            }
        }

        // Until this line runs, the comparisons in the setContinentHighlighted methods still see
        // the previous continent, so a call made during the coroutine can start a second one.
        continentCurrentlyHightlighted = continentToHighlight;
    }

	/// <summary>
	/// Calculates the number of reinforcements the passed in Player is allocated for the current turn.
	/// </summary>
	/// <returns>The amount of new armies the Player should receive</returns>
	public int calculatePlayerPlacementBonus(Player player)
	{
		// Reinforcements are owned territories divided by Constants.BONUS_DIVISOR using integer
		// division, raised to at least BONUS_DIVISOR, plus the bonus of every continent the player
		// fully owns. For example, with a divisor D, owning 5·D territories gives 5, and owning
		// fewer than D·D territories gives D.
		int numberOfTerritories = 0;
		int continentBonuses = 0;

		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(terrData.territory.currentOwner == player)
				{
					numberOfTerritories++;
				}
			}

			// Looks up the continent again by name inside doesPlayerControlContinent, so two
			// continents sharing a name would both be judged by the first one.
			if(doesPlayerControlContinent(player, continent.name))
			{
				continentBonuses += continent.bonusAmount;
			}
		}

		// Integer division truncates, so the remainder of territories below one divisor's worth
		// adds nothing.
		int calcedReinforcements = numberOfTerritories / Constants.BONUS_DIVISOR;

		if(calcedReinforcements < Constants.BONUS_DIVISOR)
		{
			calcedReinforcements = Constants.BONUS_DIVISOR;
		}

		return calcedReinforcements + continentBonuses;
	}

	/// <summary>
	/// Updates the supplied map state with the states of the territories and fighters on the map
	/// </summary>
	/// <param name="mapState"></param>
	public void updateMapState(MapState mapState)
	{
        // Writes a snapshot of the board into mapState: army counts and owner indices keyed by
        // territory name, each player's card types keyed by friendlyName, plus turn and card state
        // from the other managers. A null mapState is ignored.
        if(mapState != null)
        {		
    		Dictionary<string, int> territoryArmyMap = new Dictionary<string, int>();
    		Dictionary<string, int> territoryToOwnerMap = new Dictionary<string, int>();		
    		Dictionary<string, List<int>> reinforcementCards = new Dictionary<string, List<int>>();

    		foreach(ContinentData continent in continents)
    		{
    			foreach(TerritoryData terrData in continent.territories)
    			{
    				// Keyed by the territory's name, so two territories with the same name
    				// overwrite each other here; OnValidate reports such duplicates.
    				territoryArmyMap[terrData.territory.name] = terrData.territory.getNumberOfArmies();
    				// The owner is stored as an index from GameManager, and
    				// assignPlayersToTerritories later uses it to index
    				// GameManager.instance.players.
    				territoryToOwnerMap[terrData.territory.name] = GameManager.instance.getPlayerIndex(terrData.territory.currentOwner);
    			}
    		}
			
			foreach(Player player in GameManager.instance.players)
			{
				List<int> cardTypes = new List<int>();

				// Null player slots are skipped and get no entry in reinforcementCards.
				if(player != null)
				{
					foreach(Card card in player.cards)
					{
						// Card types are stored as their integer values.
						cardTypes.Add(Convert.ToInt32(card.cardType));
					}

					reinforcementCards[player.friendlyName] = cardTypes;
				}
			}

            mapState.placeableArmies = GameManager.instance.currentPlayersTurn.placeableArmies;
            mapState.territoryArmyMap = territoryArmyMap;
            mapState.territoryToOwnerMap = territoryToOwnerMap;
            mapState.reinforcementCards = reinforcementCards;
            mapState.usedPowerCards = CardManager.instance.playedPowerCards;

            // Named values from BriefManager are only copied for campaign games where a
            // BriefManager exists.
            if(mapState.isCampaignGame && BriefManager.instance != null)
            {
                mapState.namedBoolValues = BriefManager.instance.namedBoolValues;
                mapState.namedNumberValues = BriefManager.instance.namedNumberValues;
            }
            mapState.userPowerCardThisTurn = CardManager.instance.hasUsedPowerCardThisTurn;
            mapState.awardCard = GameManager.instance.awardCard;
        }
	}
	
	/// <summary>
	/// Configures the territories to start out belonging to a certain owner. 
	/// </summary>
	/// <param name="players">List of the players in a game</param>
	/// <param name="preConfiguredTerritories">If true, distribute the territories according to the pre-figured values.</param>
	public void assignPlayersToTerritories(List<Player> players, MapState mapstate, bool onlineGame = false, bool preConfiguredTerritories = false)
	{
		// Fighter animation is off while owners and armies change and is turned back on at the
		// end, so an exception part way through would leave it off.
		FighterManager.instance.animationEnabled = false;

		if(mapstate != null)
		{
			foreach(KeyValuePair<string, int> pair in mapstate.territoryToOwnerMap)
			{
				int owner = pair.Value;
				
				// Only owners are restored on this path; army counts are not set here. A territory
				// name missing from the map gives a null from getTerritoryByName.
				getTerritoryByName(pair.Key).currentOwner = GameManager.instance.players[owner];
			}
		}
		else if(preConfiguredTerritories) // assign territories at hard-coded states
		{
			
			foreach(ContinentData continent in continents)
			{
				foreach(TerritoryData terrData in continent.territories)
				{
					// Unity's implicit bool conversion skips entries whose Territory is missing or
					// destroyed.
					if(terrData.territory)
					{
						// A negative defaultOwner means the neutral player; any other value
						// indexes the players list that was passed in.
						if(terrData.defaultOwner < 0)
						{
							terrData.territory.currentOwner = GameManager.instance.neutralPlayer;
						}
						else
						{
							terrData.territory.currentOwner = players[terrData.defaultOwner];
						}

						terrData.territory.setNumberOfArmies(terrData.defaultAmountOfArmies);
					}
				}
			}
		}
		else
		{
			List<Territory> territoryList = new List<Territory>();
			
			foreach(ContinentData continent in continents)
			{
				foreach(TerritoryData terrData in continent.territories)
				{
					if(terrData.territory)
					{
						territoryList.Add(terrData.territory);
					}
				}
			}
			
			// Territories are dealt at random, one at a time, cycling from the last player down to
			// the first. For example, with 3 players and 7 territories the order is players 2, 1,
			// 0, 2, 1, 0, 2, so player 2 ends up with three territories.
			int playerIndex = players.Count - 1; // start from the top index and decrement for distribution order
			while(territoryList.Count > 0)
			{
				int randomTerrIndex = UnityEngine.Random.Range(0, territoryList.Count);
				territoryList[randomTerrIndex].currentOwner = players[playerIndex];
				// Every randomly dealt territory starts with Constants.MINIMUM_ARMIES.
				territoryList[randomTerrIndex].setNumberOfArmies(Constants.MINIMUM_ARMIES);
				territoryList.RemoveAt(randomTerrIndex);
				
				playerIndex--;
				if(playerIndex < 0)
				{
					playerIndex = players.Count - 1;
				}
			}
		}

		FighterManager.instance.animationEnabled = true;
	}

	/// <summary>
	/// Used to clear out the number of armies on the board after a game
	/// </summary>
	public void resetTerritoryArmies()
	{
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				terrData.territory.setNumberOfArmies(Constants.MINIMUM_ARMIES);
				terrData.territory.currentOwner = null;
			}
		}
	}

    /// <summary>
    /// Counts territories with a null owner; territories owned by the neutral player object are not
    /// counted.
    /// </summary>
    public int getNumberOfNeutralTerritories()
    {
        int count = 0;
        foreach(ContinentData continent in continents)
        {
            foreach(TerritoryData terrData in continent.territories)
            {
                if(terrData.territory.currentOwner == null)
                {
                    count++;
                }
            }
        }

        return count;
    }

    public void loadMap(bool loadLocal = false)
    {

    }

    public void saveTerritoryOwners()
    {

    }
	
	public void saveMap(bool saveLocal = false)
	{

    }

	/// <summary>
	/// Get a Territory by its name attribute
	/// </summary>
	/// <param name="territoryName"></param>
	/// <returns></returns>
	public Territory getTerritoryByName(string territoryName)
	{
		Territory returnTerritory = null;
		
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(terrData.territory.name == territoryName)
				{
					returnTerritory = terrData.territory;
				}
			}
		}
		
		return returnTerritory;
	}
	
	/// <summary>
	/// Get the total number of armies owned by a player.
	/// </summary>
	/// <returns>Number of armies, not including those who are currently in combat</returns>
	public int getNumberOfArmiesOwnedByPlayer(int player, MapState mapState = null)
	{
		int count = 0;

		if(mapState != null)
		{
			foreach(var territoryPair in mapState.territoryToOwnerMap)
			{
				if(territoryPair.Value == player)
				{
					// Assumes every territory in territoryToOwnerMap also has an entry in
					// territoryArmyMap, as updateMapState writes both together.
					count += mapState.territoryArmyMap[territoryPair.Key];
				}
			}
		}
		else
		{
			foreach(ContinentData continent in continents)
			{
				foreach(TerritoryData terrData in continent.territories)
				{
					if(player < 0)
					{
						if(terrData.territory.currentOwner == GameManager.instance.neutralPlayer)
						{
							count += terrData.territory.getNumberOfArmies();
						}
					}
					else
					{
						if(terrData.territory.currentOwner == GameManager.instance.players[player])
						{
							count += terrData.territory.getNumberOfArmies();
						}
					}
				}
			}
		}

		return count;
	}
	

	/// <param name="player">Player/Faction we want number of territories for.</param>
	public int getNumberOfTerritoriesOwnedByPlayer(int player, MapState mapState = null)
	{
		int numberOfTerritories = 0;

		if(mapState != null)
		{
			foreach(var territoryPair in mapState.territoryToOwnerMap)
			{
				if(territoryPair.Value == player)
				{
					numberOfTerritories++;
				}
			}
		}
		else
		{
			foreach(ContinentData continent in continents)
			{
				foreach(TerritoryData terrData in continent.territories)
				{
					if(terrData.territory.currentOwner != null)
					{
						if(player < 0)
						{
							if(CampaignLevelManager.instance != null && terrData.territory.currentOwner == GameManager.instance.neutralPlayer)
							{
								numberOfTerritories++;
							}
						}
						else
						{
							if(player < GameManager.instance.immutablePlayers.Count && terrData.territory.currentOwner == GameManager.instance.immutablePlayers[player])
							{
								numberOfTerritories++;
							}
						}
					}
				}
			}
		}
		
		return numberOfTerritories;
	}
	
	/// <summary>
	/// Get all the territories owned by a player
	/// </summary>
	/// <returns>List of territories owned by the given player</returns>
	/// <param name="player">Player.</param>
	public List<Territory> getTerritoriesOwnedByPlayer(Player player)
	{
		// The null check keeps a null player from matching unowned territories.
		List<Territory> terrs = new List<Territory>();
		
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(terrData.territory.currentOwner != null && terrData.territory.currentOwner == player)
				{
					terrs.Add(terrData.territory);
				}
			}
		}
		
		return terrs;
	}

	public void setAllTerritoriesHighlightStatus(bool isHighlighted)
	{
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(terrData.territory != null)
				{
					terrData.territory.setHighlighted(isHighlighted, false);
				}
			}
		}
	}

	/// <summary>
	/// neighborsConfigured is an auto-property, which Unity does not serialize, so it reads false
	/// after each load until markTerritoryDataConfigured sets it.
	/// </summary>
	public List<Territory> getUnconfiguredTerritories()
	{
		List<Territory> foundTerritories = new List<Territory>();
		
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
                if(!terrData.neighborsConfigured)
                    foundTerritories.Add(terrData.territory);
			}
		}

		return foundTerritories;
	}

	public void markTerritoryDataConfigured(Territory territory, bool configured = true)
	{
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(territory == terrData.territory)
				{
					terrData.neighborsConfigured = configured;
					// Only leaves the inner loop; the remaining continents are still searched.
					break;
				}
			}
		}
	}

	/// <summary>
	/// Rebuilds continents from continentList, making one TerritoryData per Territory with its name
	/// copied. Neighbors, default owners and connectors are not carried over, so existing neighbor
	/// data is lost.
	/// </summary>
	public void applyContinentListToContinentData()
	{
		// Allocated before the checks, so an empty or null list leaves continents as an empty
		// array.
		continents = new ContinentData[continentList != null ? continentList.Count : 0];
		int i = 0;
		
		if(continentList == null || continentList.Count < 1)
		{
			Debug.LogError("Empty Continent list");
			return;
		}

		foreach(Continent continent in continentList)
		{
			ContinentData data = new ContinentData();
			data.name = continent.name;
			data.bonusAmount = continent.bonus;
			
			// If a bad value was passed, just error out entirely instead of saving half the continents
			if(data.bonusAmount < 0)
			{
				// Returning here leaves the current slot and every later slot of the new array
				// null.
				Debug.LogError("Must set bonus amounts first");
				return;
			}

			List<TerritoryData> territoryList = new List<TerritoryData>();
            foreach(Territory territory in continent.territories)
            {
                TerritoryData territoryData = new TerritoryData();
                territoryData.territory = territory;
                territoryData.name = territory.name;
                territoryList.Add(territoryData);
            }

            data.territories = territoryList.ToArray();
            
			continents[i] = data;
			
			i++;
		}
	}

    /// <summary>
    /// This function will find an empty center gameobject on a territory, find the mesh center, and position the center point at the mesh center
    /// </summary>
    [ContextMenu("Auto Territory Centers")]
    public void autoTerritoryCenters()
    {
        foreach(var continent in continents)
        {
            foreach(var territoryData in continent.territories)
            {
                if(territoryData.territory == null)
                {
                    Debug.LogError("Territory null");
                    continue;
                }

                var centerTransform = territoryData.territory.transform.Find("Center");
                GameObject center = centerTransform != null ? centerTransform.gameObject : null;

                // Accepts a lowercase "center" child before creating a new one.
                if(center == null)
                {
                    centerTransform = territoryData.territory.transform.Find("center");
                    center = centerTransform != null ? centerTransform.gameObject : null;
                }

                if(center == null)
                {
                    
                    center = new GameObject("Center");
                    center.transform.parent = territoryData.territory.transform;
                }

                // Reset to the territory's origin first, so a territory without a MeshRenderer
                // still ends up with its center at the origin.
                center.transform.localPosition = Vector3.zero;

                if(territoryData.territory != null)
                {
                    MeshRenderer meshRenderer = territoryData.territory.gameObject.GetComponent<MeshRenderer>();
                    MeshFilter meshFilter = territoryData.territory.gameObject.GetComponent<MeshFilter>();

                    // Only the MeshRenderer is checked, but the vertices are read from the
                    // MeshFilter, so both components need to be present.
                    if(meshRenderer != null)
                    {
                        Vector3 meshCenter = new Vector3();
                        Vector3[] vertices = meshFilter.sharedMesh.vertices;
                        var i = 0;
                        for(; i < vertices.Length; i++)
                        {
                            meshCenter += vertices[i]; 
                        }

                        meshCenter /= i; 
                    
                        center.transform.localPosition = meshCenter;                     
                    }
                    else
                    {
                        Debug.LogError("Mesh renderer null");
                    }
                }
                else
                {
                    Debug.LogError("Territory null");
                }
             }
        }
    }

	/// <summary>
	/// Return true if another territory in the list has the same name
	/// </summary>
	/// <param name="territoryToCheck"></param>
	/// <returns></returns>
	private bool doesTerritoryWithSameNameExist(Territory territoryToCheck)
	{
		bool foundTerrWithSameName = false;
		
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(terrData.territory != territoryToCheck && terrData.territory.name == territoryToCheck.name)
				{
					foundTerrWithSameName = true;
					
					return foundTerrWithSameName;
				}
			}
		}
		
		return foundTerrWithSameName;
	}
	
    /// <summary>
    /// Editor gizmos: a sphere at each territory's center, colored by its campaign default owner,
    /// and cyan lines to each neighbor. A two-way link is drawn once from each end.
    /// </summary>
    void OnDrawGizmos()
    {
        if (campaignManager == null)
        {
            // Cached after the first lookup; when no campaign is in the scene, FindObjectOfType
            // runs again on every gizmo pass.
            campaignManager = FindObjectOfType<CampaignLevelManager>();
        }

        foreach (ContinentData continent in continents)
        {
            foreach (TerritoryData terrData in continent.territories)
            {
                if (terrData.territory == null)
                {
                    // A missing territory stops drawing for the rest of the map, not just for this
                    // entry.
                    return;
                }
				if (campaignManager != null)
				{
					// Owner -1 draws white and 0 draws the campaign player's color; n ≥ 1 uses
					// enemy configuration n − 1. A value past the last enemy keeps whatever color
					// was set last.
					if(terrData.defaultOwner == -1) // Neutral
						Gizmos.color = Color.white;
					else if(terrData.defaultOwner == 0) // Player
						Gizmos.color = campaignManager.playerConfiguration.playerColor.color;
					else if(terrData.defaultOwner - 1 < campaignManager.enemyConfigurations.Count) // AI
						Gizmos.color = campaignManager.enemyConfigurations[terrData.defaultOwner - 1].playerColor.color;
						
				}
				else
				{
					Gizmos.color = Color.white;
				}
                Gizmos.DrawSphere(terrData.territory.centerPoint.position, 10f);

                if (terrData.territory != null && getNeighbors(terrData.territory) != null)
                {
                    foreach (Territory neighbor in getNeighbors(terrData.territory))
                    {
                        Gizmos.color = Color.cyan;
                        Gizmos.DrawLine(terrData.territory.centerPoint.position, neighbor.centerPoint.position);
                    }
                }
            }
        }
    }
	
	/// <summary>
	/// Runs in the editor when values change. It warns about one-way neighbor links, strips null
	/// neighbors and flags their territory as unconfigured, finds the OrbitConnectionManager if
	/// none is set, reports duplicate territory names and keeps defaultOwner in step between each
	/// TerritoryData and its Territory.
	/// </summary>
	public void OnValidate()
	{
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				foreach(Territory neighbor in terrData.neighbors)
				{
					if(terrData.territory != null)
					{
						terrData.name = terrData.territory.name;
						if(neighbor != null)
						{
							// Looks up the neighbor's own neighbor array to check that the link
							// also runs back the other way.
							List<Territory> neighborNeighbors = new List<Territory>(getNeighbors(neighbor));
							
							if(!neighborNeighbors.Contains(terrData.territory))
							{
								Debug.LogWarning("Connection exists from " + terrData.territory.name + "-->" + neighbor.name +
					                 ", but not from " + neighbor.name + "-->" + terrData.territory.name);
							}
							
						}
						else
						{
							// The foreach keeps walking the original array even after neighbors is
							// replaced here, so each remaining null entry rebuilds the same
							// filtered array again.
							List<Territory> notNullNeighbors = new List<Territory>();
							foreach(Territory neighborToCheck in terrData.neighbors)
							{
								if(neighborToCheck != null)
									notNullNeighbors.Add(neighborToCheck);
							}
							
							terrData.neighbors = notNullNeighbors.ToArray();

							terrData.neighborsConfigured = false;
						}
					}
				}
			}
		}

        if (orbitConnectionManager == null)
        {
            OrbitConnectionManager orbitCI = FindObjectOfType<OrbitConnectionManager>();

            if (orbitCI != null)
            {
                orbitConnectionManager = orbitCI;
            }

        }
        
		foreach(ContinentData continent in continents)
		{
			foreach(TerritoryData terrData in continent.territories)
			{
				if(doesTerritoryWithSameNameExist(terrData.territory))
				{
					Debug.LogError("Territories with same name: " + terrData.territory.name);
				}

				// When the Territory's defaultOwner is -2 it takes the value stored in the data;
				// otherwise the Territory's value is copied into the data.
				if(terrData.territory.defaultOwner == -2)
				{
					terrData.territory.defaultOwner = terrData.defaultOwner;
				}
				else
				{
					terrData.defaultOwner = terrData.territory.defaultOwner;
				}
			}
		}
	}

	/// <summary>
	/// One territory's map entry: its Territory object, the neighbor array that attack and
	/// adjacency queries use, and the preset owner and army count used by
	/// assignPlayersToTerritories.
	/// </summary>
	[System.Serializable]
	public class TerritoryData
	{
		public string name;
		public Territory territory; // The actual Territory asset
		public Territory[] neighbors;
        public bool neighborsConfigured{ get; set;} // false by default, made true if neighbors fully configured, for debugging purposes
        /// <summary>
        /// A negative value gives the neutral player in assignPlayersToTerritories; in campaign
        /// gizmos 0 is the player and n ≥ 1 is enemy n − 1.
        /// </summary>
        public int defaultOwner;
        public int defaultAmountOfArmies = Constants.MINIMUM_ARMIES;
	}
	
	/// <summary>
	/// A named group of territories whose bonusAmount is added to reinforcements when one player
	/// owns all of them.
	/// </summary>
	[System.Serializable]
	public class ContinentData
	{
		public string name;
		public int bonusAmount;
		public TerritoryData[] territories;
        /// <summary>
        /// Connectors drawn as lines by Start; when this is null, the continent simply draws no
        /// lines.
        /// </summary>
        public NeighborConnector[] territoryConnectorsToDraw;
	}

    /// <summary>
    /// Source list that applyContinentListToContinentData turns into the continents array.
    /// </summary>
    [SerializeField]
    public List<Continent> continentList;

    public ContinentData[] continents; // This array is populated by the continentList in most cases, with the custom editor

    /// <summary>
    /// Pair of territories joined by a visible line; vectorLine is assigned in Start and recolored
    /// by updateConnectorLineColors.
    /// </summary>
    [System.Serializable]
    public class NeighborConnector
    {
        public Territory territory1;
        public Territory territory2;

        public VectorLine vectorLine{ get; set; }

        public VectorLine vectorLineHighlight{ get; set; }
    }
}
