/*
 * Holds a player's color, faction and fighter set, and builds the materials that draw the player's
 * territories and fortress. Each material getter creates its Material from a named shader on first
 * read, tints it from color, and caches it; assigning null makes the next read rebuild it. The
 * fortress is instantiated from the faction's fighter set on first read and placed at (100000,
 * 100000, 100000).
 */
using UnityEngine;

public class PlayerColor : MonoBehaviour {

	public Color color;
	public Faction faction {get; set;}
	public FighterSet fighterSet {get; set;}
	public FighterSetUnSerialized customFighters {get; set;}
	public Fortress fortress { 
		get {
			if(playerFortress == null) {
				foreach (FighterSetSlector fighterSelector in FighterManager.instance.fighterSelector) {
					// faction must be set before the first read; if no selector name matches, the
					// getter returns null.
					if(fighterSelector.name == this.faction.name) {
						playerFortress = Instantiate(fighterSelector.fighterSet.fortress);
						this.playerFortress.transform.position = new Vector3(100000, 100000, 100000);
					}
				}
			}
			return playerFortress;
		}
		set {playerFortress = value;}
	}
	public string friendlyName;
	[Range(0,1)]
	public float territoryAlpha;
	[Range(0,1)]
	public float territorySelectedAlpha;
	Material baseTerritoryMaterial;
	Material baseTerritorySelectedMaterial;
	Material baseTerritoryUnlitOutlineMaterial;
	Material baseTerritoryOutlineMaterial;
	Material baseFortressMaterial;
	Material baseSmallFighterMaterial;
	Material baseMediumFighterMaterial;
	Material baseLargeFighterMaterial;
	/// <summary>
	/// Static, so one fully transparent material is shared by every player.
	/// </summary>
	static Material baseClearMaterial;

	Fortress playerFortress;

	public Material territoryMaterial {
		get {
			if(this.baseTerritoryMaterial == null) {
				baseTerritoryMaterial = new Material(Shader.Find ("TerritoryShader"));
				// Color and alpha are read only at creation, so later changes show only after the
				// cached material is cleared.
				baseTerritoryMaterial.color = new Color(color.r, color.g, color.b, territoryAlpha );
			}
			return baseTerritoryMaterial;
		}
		set {this.baseTerritoryMaterial = value;}
	}

	public Material territorySelectedMaterial {
		get {
			if(this.baseTerritorySelectedMaterial == null) {
				baseTerritorySelectedMaterial = new Material(Shader.Find ("TerritoryShader"));
				baseTerritorySelectedMaterial.color = new Color(color.r, color.g, color.b, territorySelectedAlpha );
			}
			return baseTerritorySelectedMaterial;
		}
		set {this.baseTerritorySelectedMaterial = value;}
	}

	public Material territoryOutlineMaterial {
		get {
			if(this.baseTerritoryOutlineMaterial == null) {
				baseTerritoryOutlineMaterial = new Material(Shader.Find ("Self-Illumin/Diffuse"));
				baseTerritoryOutlineMaterial.color = new Color(color.r, color.g, color.b);
			}
			return baseTerritoryOutlineMaterial;
		}
		set {this.baseTerritoryOutlineMaterial = value;}
	}

	public static Material clearMaterial {
		get {
			if(baseClearMaterial == null) {
				baseClearMaterial = new Material(Shader.Find ("TerritoryShader"));
				baseClearMaterial.color = Color.clear;
			}
			return baseClearMaterial;
		}
		set {baseClearMaterial = value;}
	}

	public Material territoryUnlitOutlineMaterial {
		get {
			if(this.baseTerritoryUnlitOutlineMaterial == null) {
				baseTerritoryUnlitOutlineMaterial = new Material(Shader.Find ("Diffuse"));
				// Alpha is forced to 1 here, unlike the territory materials, which use the alpha
				// fields.
				baseTerritoryUnlitOutlineMaterial.color = new Color(color.r, color.g, color.b, 1.0f);
			}
			return baseTerritoryUnlitOutlineMaterial;
		}
		set {this.baseTerritoryUnlitOutlineMaterial = value;}
	}

	/// <summary>
	/// Gets the fortress material.
	/// </summary>
	public Material fortressMaterial {
		get {
			if(this.baseFortressMaterial == null) {
				baseFortressMaterial = new Material(Shader.Find ("DiffuseHighlights"));
				// Copies the textures and _SelfLighting from the fortress's own material, so the
				// first read also instantiates the fortress if it is missing.
				baseFortressMaterial.SetTexture("_MainTexture", (Texture2D)this.fortress.fortressMaterial.GetTexture ("_MainTexture"));
				baseFortressMaterial.SetTexture("_HighlightTexture", (Texture2D)this.fortress.fortressMaterial.GetTexture ("_HighlightTexture"));
				baseFortressMaterial.SetFloat("_SelfLighting", this.fortress.fortressMaterial.GetFloat("_SelfLighting"));
			}
			return baseFortressMaterial;
		}
		set {this.baseFortressMaterial = value;}
	}

	public void destroyFortress() {
		if(this.playerFortress != null) {
			// Unity's overloaded null check treats a destroyed fortress as null, so a later read
			// of fortress instantiates a new one.
			Destroy (this.playerFortress.gameObject);
		}
	}
}
