/*
 * Fades a sign in and out by driving a _Phase float on each material, the alpha of an optional
 * child Text and the alpha of an optional background Image, all from one shared curPhase value
 * that rises or falls by Time.deltaTime each frame. Every enable resets curPhase to zero and
 * starts TurnOn. Once fully on, a sign without autoAnimate waits turnOffTime, runs TurnOff and
 * then deactivates itself. Disabling stops all coroutines and hides the background, so a later
 * re-enable replays the fade from the start.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class SignController : MonoBehaviour
{
    public bool autoAnimate;
    public Material[] mats;
    public Light[] lights;
    public AudioClip changeSfx;
    public float turnOffTime;

    public bool fadeInText;
    private Text textToFadeIn;
    public Image background;
    public float backgroundAlpha;

    /// <summary>
    /// Runs from 0 to about 1. The fade loops stop on the first frame that crosses a bound, so the
    /// value can overshoot by one frame's delta.
    /// </summary>
    private float curPhase;

    // Use this for initialization
    void Start()
    {
        if (fadeInText)
        {
            textToFadeIn = GetComponentInChildren<Text>();
            if (textToFadeIn != null)
            {
                textToFadeIn.color = new Color(textToFadeIn.color.r, textToFadeIn.color.g, textToFadeIn.color.b, 0);
            }
        }

        // OnEnable has already started TurnOn on this first activation; one fade runs, not two.
        StopAllCoroutines();
        StartCoroutine(TurnOn());
    }

    private IEnumerator TurnOn()
    {
        while(curPhase < 1f)
        {
            curPhase += Time.deltaTime;
            for(int i = 0; i < mats.Length; i++)
            {
                mats[i].SetFloat("_Phase", curPhase);
            }

            if(fadeInText)
            {
                if (textToFadeIn != null)
                {
                    textToFadeIn.color = new Color(textToFadeIn.color.r, textToFadeIn.color.g, textToFadeIn.color.b, curPhase);
                }
            }

            // The background alpha follows the phase only below backgroundAlpha, so it freezes
            // just under that cap: with a cap of 0.5 and steps of 0.02 it ends near 0.48 while the
            // text reaches full alpha.
            if(background != null && curPhase < backgroundAlpha)
            {
                background.color = new Color(background.color.r, background.color.g, background.color.b, curPhase);
            }

            yield return new WaitForEndOfFrame();
        }

        // Without autoAnimate, the sign stays lit for turnOffTime seconds before it fades out;
        // with it, StayOn does the same and the fades loop.
        if(!autoAnimate)
        {
            yield return new WaitForSeconds(turnOffTime);
            StartCoroutine(TurnOff());
        }
        else
        {
            StartCoroutine(StayOn());
        }
    }

    private IEnumerator TurnOff()
    {
        while (curPhase > 0f)
        {
            curPhase -= Time.deltaTime;
            for (int i = 0; i < mats.Length; i++)
            {
                mats[i].SetFloat("_Phase", curPhase);
            }

            if (fadeInText)
            {
                if (textToFadeIn != null)
                {
                    textToFadeIn.color = new Color(textToFadeIn.color.r, textToFadeIn.color.g, textToFadeIn.color.b, curPhase);
                }
            }

            // On the way down, the background keeps its capped alpha until the phase drops below
            // backgroundAlpha.
            if (background != null && curPhase < backgroundAlpha)
            {
                background.color = new Color(background.color.r, background.color.g, background.color.b, curPhase);
            }

            yield return new WaitForEndOfFrame();
        }

        // The autoAnimate branch stays dark for two seconds in StayOff and then fades back in.
        // Otherwise, deactivating the object fires OnDisable.
        if(autoAnimate)
        {
            StartCoroutine(StayOff());
        } else
        {
            this.gameObject.SetActive(false);
        }
    }

    private IEnumerator StayOn()
    {
        yield return new WaitForSeconds(turnOffTime);
        StartCoroutine(TurnOff());
    }

    private IEnumerator StayOff()
    {
        yield return new WaitForSeconds(2f);
        StartCoroutine(TurnOn());
    }

    private void OnEnable()
    {
        for (int i = 0; i < mats.Length; i++)
        {
            mats[i].SetFloat("_Phase", 0f);
        }

        curPhase = 0f;

        if (fadeInText)
        {
            textToFadeIn = GetComponentInChildren<Text>();
            if (textToFadeIn != null)
            {
                textToFadeIn.color = new Color(textToFadeIn.color.r, textToFadeIn.color.g, textToFadeIn.color.b, 0);
            }
        }
        if(background != null)
        {
            // Shown again here because OnDisable hides it.
            background.gameObject.SetActive(true);
            background.color = new Color(background.color.r, background.color.g, background.color.b, 0);
        }

        StartCoroutine(TurnOn());
    }

    private void OnDisable()
    {
        for (int i = 0; i < mats.Length; i++)
        {
            mats[i].SetFloat("_Phase", 0f);
        }

        curPhase = 0f;
        if (background != null)
        {
            background.gameObject.SetActive(false);
        }

        StopAllCoroutines();
    }
}
