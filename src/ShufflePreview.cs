/*
 * Loops random market entries as spinning previews under this object, fading each one in and out
 * by swapping its mesh materials for copies of transitionMaterial and driving their _Phase float.
 * Setting previewsToCycleThrough rebuilds the index pool and starts the cycle coroutine when the
 * object is active and no cycle is running. OnEnable reassigns the stored list to restart the
 * cycle, and OnDisable clears cycling and mutex. Each pass picks an entry with getNextRandomIndex,
 * fades in over transitionTime, holds for showTime, fades out, then destroys the preview and its
 * materials.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class ShufflePreview : MonoBehaviour {
	public Image previewSlot;
	public Material transitionMaterial;

	private List<MarketEntry> previewObjects;
	private List<int> randomIndexes;
	public bool cycling;
	public float transitionTime;
	public float showTime;
	private float phase;
	private MarketEntry currentMarketEntry;
	private GameObject currentPreviewObject;
	/// <summary>
	/// Set while the coroutine runs, so reassigning the list doesn't start a second cycle.
	/// Deactivating the object stops its coroutines, which is why OnDisable clears it.
	/// </summary>
	private bool mutex;
	/// <summary>
	/// The index returned last, used to avoid showing the same entry twice in a row.
	/// </summary>
	private int lastIndex;

	// Use this for initialization
	void Start () {
		randomIndexes = new List<int> ();
	}

	public List<MarketEntry> previewsToCycleThrough
	{
		get { return previewObjects; }
		// Every assignment refills the pool with 0..Count-1, so three entries give [0,1,2]. A null
		// value empties the pool but keeps the old list.
		set { if (randomIndexes == null)
			{
				randomIndexes = new List<int>();
			}
			randomIndexes.Clear();
			int i = 0;
			if(value != null)
			{
				previewObjects = value;
				foreach (MarketEntry me in previewObjects)
				{
					randomIndexes.Add(i);
					i++;
				}
				// Cycling only starts while the object is active in the hierarchy, has entries,
				// and has no cycle already running.
				if (gameObject.activeSelf && gameObject.activeInHierarchy && previewObjects != null && previewObjects.Count>0 && mutex == false)
				{
					cycling = true;
					StartCoroutine (cycleThroughObjects ());
				}
			}
		} 
	}

	IEnumerator cycleThroughObjects()
	{
		mutex = true;
		while(cycling == true)
		{
			// The entry is cleared at the end of every pass, so a new one is drawn each loop.
			if (currentMarketEntry == null)
			{
				int index = getNextRandomIndex ();
				currentMarketEntry = previewsToCycleThrough[index];
			}
			if (currentPreviewObject != currentMarketEntry.previewObject)
			{
				// The old preview is destroyed before the entry's prefab is instantiated, placed
				// at this object's origin and scaled by previewScale.
				if (currentPreviewObject != null)
				{
					Destroy (currentPreviewObject);
					currentPreviewObject = null;
				}
				if (currentMarketEntry.previewObject != null)
				{
					currentPreviewObject = Instantiate(currentMarketEntry.previewObject);
					currentPreviewObject.transform.parent = transform;
					float previousScale = currentPreviewObject.transform.localScale.x;
					currentPreviewObject.transform.localPosition = new Vector3(0f, 0f, 0f);
					currentPreviewObject.transform.localScale = Vector3.one * currentMarketEntry.previewScale;
					
					Fighter fighter = currentPreviewObject.GetComponent<Fighter>();
					if (fighter != null) {
						fighter.dontAutoSetLayer = true;
						currentPreviewObject.layer = LayerMask.NameToLayer ("UI");
						currentPreviewObject.SetLayerRecursively (LayerMask.NameToLayer ("UI"));
					}
					
					MarketShowcaseSpinning spinning = currentPreviewObject.gameObject.AddComponent<MarketShowcaseSpinning>();
					spinning.tiltVeiw = currentMarketEntry.previewTilt;
					spinning.yRotationSpeed = currentMarketEntry.previewRotationSpeed;
					
				}
			}
			
			// Each renderer's materials are replaced by new copies of transitionMaterial that
			// carry the original texture, taken from _MainTexture when the first material has it
			// and from mainTexture otherwise. The copies are collected so _Phase can be driven on
			// all of them. An entry without a preview object has no renderers and shows nothing for its turn.
			List<MeshRenderer> renderers = currentPreviewObject == null ? null : new List<MeshRenderer>(currentPreviewObject.GetComponentsInChildren<MeshRenderer>(true));
			List<Material> materials = new List<Material>();
			if (renderers != null)
			{
				Texture mainTexture = null;
				foreach(Material m in materials)
				{
					m.SetFloat("_Phase", phase);
				}
				
				foreach (MeshRenderer mr in renderers)
				{
					var materialList = new List<Material>();
					Material[] mats = mr.sharedMaterials;
					for (int i = 0; i < mats.Length;i++)
					{
						Material thisMaterial = mats[i];
						Material trueMat = Instantiate(transitionMaterial);
						
						//attempt to track changes to the _MainTexture
						if (mr.sharedMaterial.HasProperty ("_MainTexture")) {
							mainTexture = thisMaterial.GetTexture ("_MainTexture");
						} else if (mr.sharedMaterial.mainTexture != null) {
							mainTexture = thisMaterial.mainTexture;
						}
						
						trueMat.mainTexture = mainTexture;
						materialList.Add (trueMat);
						
					}
					mr.materials = materialList.ToArray ();
					materials.AddRange (materialList);
				}
			}
			float transitionCounter = 0f;
			float percentageCounter = 0f;
			// Fade-in: phase follows elapsed time over transitionTime, so 0.5 s at 60 fps takes
			// about 30 frames. The last frame can overshoot 1, so phase is pinned to exactly 1
			// afterwards. A transitionTime of zero finishes in one frame.
			while (percentageCounter<1f)
			{
				transitionCounter += Time.deltaTime;
				percentageCounter = transitionCounter / transitionTime;
				phase = percentageCounter;
				foreach (Material m in materials)
				{
					m.SetFloat ("_Phase", phase);
				}
				yield return null;
			}

			phase = 1f;
			foreach(Material m in materials)
			{
				m.SetFloat("_Phase", phase);
			}
			yield return new WaitForSeconds (showTime);

			transitionCounter = 0f;
			percentageCounter = 0f;
			// Fade-out mirrors it with phase = 1 - progress, and ends pinned at 0.
			while (percentageCounter<1f)
			{
				transitionCounter += Time.deltaTime;
				percentageCounter = transitionCounter / transitionTime;
				phase = 1f - percentageCounter;
				foreach (Material m in materials)
				{
					m.SetFloat ("_Phase", phase);
				}
				yield return null;
			}

			phase = 0f;
			foreach(Material m in materials)
			{
				m.SetFloat("_Phase", phase);
			}
			// The material copies are destroyed a frame after their object, since Destroy is
			// deferred to the end of the frame.
			currentMarketEntry = null;
			Destroy (currentPreviewObject);

			yield return null;

			foreach (Material m in materials)
			{
				Destroy (m);
			}
			materials = null;

			yield return null;
		}
	}

	/// <summary>
	/// Draws without replacement, refilling with 0..Count-1 when the pool is empty, so every entry
	/// appears once per round. A draw equal to lastIndex is replaced by a second draw, and the
	/// first one isn't put back. Example: pool [2] with lastIndex 2 removes 2, finds the pool
	/// empty, and returns 2 anyway.
	/// </summary>
	int getNextRandomIndex()
	{
		int result = 0;
		if (randomIndexes == null)
		{
			randomIndexes = new List<int>();
		}
		if (randomIndexes.Count < 1)
		{
			int i = 0;
			for(int j = 0; j < previewObjects.Count;j++)
			{
				randomIndexes.Add(i);
				i++;
			}
		}
		// Integer Random.Range excludes its maximum, so the position is valid whenever the pool is
		// non-empty. An empty entry list gives 0.
		int position = Random.Range (0, randomIndexes.Count);
		if (position < randomIndexes.Count)
		{
			result = randomIndexes[position];
			randomIndexes.RemoveAt(position);
			if(result == lastIndex)
			{
				position = Random.Range (0, randomIndexes.Count);
				if (position < randomIndexes.Count)
				{
					result = randomIndexes[position];
					randomIndexes.RemoveAt(position);
				}
			}
		}
		lastIndex = result;
		return result;
	}

	//fire the coroutine off when this object is active
	void OnEnable()
	{
		cycling = true;
		if(previewObjects!= null)
		{
			// Going through the setter is what restarts the cycle after re-enabling.
			previewsToCycleThrough = previewObjects;
		}
	}

	void OnDisable()
	{
		cycling = false;
		mutex = false;
	}
}
