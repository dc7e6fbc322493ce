/*
 * Holds per-level camera and skybox settings. It also keeps an editor-side list of
 * camera-target-to-texture entries in which one entry is the default.
 */
using System;
using UnityEngine;

[Serializable]
public class CameraTargetToTexture
{
    public string name;

    public bool defaultTarget;

    public CameraTarget cameraTarget;

    public Texture texture;

    /// <summary>
    /// Defaults to 1000 for new entries unless changed in the Inspector.
    /// </summary>
    public float zOffset                           = 1000f;
}

public class LevelConfigManager : MonoBehaviour
{
    public Material skyBox;

    public static LevelConfigManager instance { get; private set;}

    public System.Collections.Generic.List<CameraTargetToTexture> cameraTargetsToTextures;

    /// <summary>
    /// Index of the entry last known to be the default. OnValidate uses it to clear the old flag
    /// when a second one is ticked.
    /// </summary>
    private int previousDefaultIndex = -1;

    private void Awake()
    {
        if(instance != null && instance != this){
            Destroy(this.gameObject);
        }

        LevelConfigManager.instance = this;
    }

    private void Start()
    {
        // With no skybox material, the rig camera is set to clear nothing each frame.
        if (skyBox == null)
        {
            ApplicationManager.instance.cameraRig.targetCamera.clearFlags = CameraClearFlags.Nothing;
        }
    }

    /// <summary>
    /// Runs in the editor when values change, and keeps exactly one entry flagged as default.
    /// </summary>
    private void OnValidate()
    {
        int count = 0;
        foreach(CameraTargetToTexture item in cameraTargetsToTextures){
            if(item.defaultTarget){
                count++;
            }
        }

        if(cameraTargetsToTextures != null && cameraTargetsToTextures.Count > 0)
        {
            // No default is ticked, so the first entry becomes the default.
            if(count == 0){
                cameraTargetsToTextures[0].defaultTarget = true;
                previousDefaultIndex = 0;
            }else if (count == 1)
            {
                for (int i = 0; i < cameraTargetsToTextures.Count; i++)
                {
                    if(cameraTargetsToTextures[i].defaultTarget){
                        previousDefaultIndex = i;
                        break;
                    }
                }
            }else{
                cameraTargetsToTextures[previousDefaultIndex].defaultTarget = false;
                for (int i = 0; i < cameraTargetsToTextures.Count; i++)
                {
                    if(cameraTargetsToTextures[i].defaultTarget){
                        previousDefaultIndex = i;
                        break;
                    }
                }
            }
        }
    }
}
