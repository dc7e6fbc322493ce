/*
 * Drives a dissolve between two owner colours. startTransition puts dissolve shaders on the
 * territory and border materials and sets their colours and pattern, then sets the flag; Update
 * lowers a shared slice value each frame and writes the derived power until it falls below 0.2.
 * The coroutine finishes once Update clears the flag, so callers can yield on it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class DissolveOnTransition : MonoBehaviour {
    public Shader dissolveShader;
    public Shader unlitDissolveShader;
    public float dissolveSpeed = 0.1f;
    public Texture2D dissolvePattern;
    public Color dissolveEmissionColor;

    private float sliceAmount = 0;
    private bool dissolve = false;
    private Territory territory;

    // Update is called once per frame
    void Update () {
		if (dissolve) {
            sliceAmount -= Time.deltaTime * dissolveSpeed;
            // Power starts at 0.65 and falls by sin(0.9)≈0.78 per unit of slice; at the default
            // speed 0.1 the slice drops 0.1 per second, so power passes 0.2 after about 5.75
            // seconds.
            float dissolveValue = 0.65f + Mathf.Sin(0.9f) * sliceAmount;
            transform.GetComponent<Renderer>().material.SetFloat("_DissolvePower", dissolveValue);
            territory.border.GetComponent<Renderer>().material.SetFloat("_DissolvePower", dissolveValue);
            territory.fortressBase.GetComponent<Renderer>().material.SetFloat("_DissolvePower", dissolveValue);
            // Clearing the flag here is what ends the waiting loop in startTransition.
            if (GetComponent<Renderer>().material.GetFloat("_DissolvePower") < .2f)
                dissolve = false;
        }
    }

    public IEnumerator startTransition(Color startColor, Color endColor, Territory targetTerritory) {
        dissolveEmissionColor = (startColor + endColor) / 2;
        territory = targetTerritory;

        setDissolveShader(territory.GetComponent<Renderer>().material, startColor, endColor, dissolveShader);
        setDissolveShader(territory.border.material, startColor, endColor, unlitDissolveShader);
        dissolve = true;
        // Resetting the slice makes every transition start from power 0.65, even after an earlier
        // one.
        sliceAmount=0;

        while (dissolve)
            yield return 0;
    }

    private void setDissolveShader(Material targetMaterial, Color startColor, Color endColor, Shader shader) {
        dissolveEmissionColor = (startColor + endColor) / 2;
        targetMaterial.shader = shader;
        targetMaterial.SetColor("_MTColor", startColor);
        targetMaterial.SetColor("_STColor", endColor);
        targetMaterial.SetColor("_DissolveEmissionColor", dissolveEmissionColor);
        targetMaterial.SetFloat("_DissolveEmissionThickness", -0.05f);
        targetMaterial.SetTexture("_DissolveTex", dissolvePattern);
        // A random offset of 1 to 10 on each axis places the pattern differently on each call.
        targetMaterial.SetTextureOffset("_DissolveTex", new Vector2(UnityEngine.Random.Range(1f, 10f), UnityEngine.Random.Range(1f, 10f)));
    }
}
