/*
 * Expands a UI element into an enlarged preview and animates it back again. expandPreview records
 * the element's world position, scale and parent, optionally reparents it, and starts a coroutine
 * that moves it to the target local position and scales it up by 2.82 over 0.3 seconds while
 * fading in the mask buttons. Once it is expanded, pressing the element or any mask, or a
 * BackButtonPressed notification, calls returnPreview. That clears those handlers and plays the
 * reverse animation, restoring parent, anchors and local position. A static flag blocks any second
 * expansion while a preview is expanding, shown or returning, and screen rotation stays disabled
 * for that whole time.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class PreviewFrame : MonoBehaviour {
    
    /// <summary>
    /// Shared by every instance: it is set at the start of the expand and cleared only at the end
    /// of the return animation, so calls to expandPreview made during either animation are ignored.
    /// </summary>
    public static bool showingPreview{get;private set;}
    
    /// <summary>
    /// Multiplier for the expanded scale, for example a localScale of (1,1,1) ends at
    /// (2.82,2.82,2.82).
    /// </summary>
    const float scale = 2.82f;
    const float timeToScale = 0.3f;
    
    public Text objectName;
    public GameObject previewObject;
    public Button button;
 
    Vector3 previousLocation,previousScale;
    RectTransform previousParent;
    Transform transformToAttachTo;
    Vector3 expandPosition;

    List<Button> masks;
    Vector3 localPosition;

    Vector2 previousAnchorMin,previousAnchorMax;

    /// <summary>
    /// viewPortPosition becomes the target localPosition in the space of the new parent if one is
    /// given. It is also kept in expandPosition so the re-arm handler can expand again with the
    /// same arguments.
    /// </summary>
    public void expandPreview(Vector3 viewPortPosition,Transform transformToAttachTo = null,List<Button> masks = null)
    {
        if(showingPreview)
        {
            return;
        }
        ApplicationManager.instance.setScreenRoationAbility(false);
        // Saved before any reparenting and written back at the end of the return animation.
        localPosition = transform.localPosition;
        showingPreview = true;
        if(transformToAttachTo != null)
        {
            previousParent = transform.parent as RectTransform;
            gameObject.transform.SetParent(transformToAttachTo,true);
            this.transformToAttachTo = transformToAttachTo;
        }
        expandPosition = viewPortPosition;
        previousLocation = transform.position;
        previousScale = gameObject.transform.localScale;
        // Clears the element's handlers so it does nothing while it animates; the back handler is
        // attached only once the expansion finishes.
        button.removeAllPointerEvents();
        StartCoroutine(expandPreviewEnumerator(viewPortPosition,masks));
    }

    IEnumerator expandPreviewEnumerator(Vector3 targetPosition,List<Button> masks)
    {
        if(masks == null)
        {
            masks = new List<Button>();
        }
        // Stored so returnPreview can clear and hide the same masks; a null list becomes empty, so
        // the mask loops do nothing.
        this.masks = masks; 
        foreach (Button button in masks)
        {
            button.gameObject.SetActive(true);
            button.removeAllPointerEvents();            
            button.setColor(Color.clear);
        }
        float startTime = Time.time;
        Vector3 startPosition = transform.localPosition;
        Vector3 startScale = transform.localScale;
        Vector3 endScale = transform.localScale * scale;
        float finalAlpha = .9f;
        float frac = (Time.time - startTime) / timeToScale;
        RectTransform rectTransform = transform as RectTransform;
        if(rectTransform != null)
        {
            previousAnchorMin = rectTransform.anchorMin;
            // Centred anchors make targetPosition relative to the parent's centre; the previous
            // anchors are put back when the preview returns.
            rectTransform.anchorMin = new Vector2(.5f,.5f);
            previousAnchorMax = rectTransform.anchorMax;
            rectTransform.anchorMax = new Vector2(.5f,.5f);
        }
        // frac runs from 0 toward 1, so a frame at 0.15s gives 0.5; the exact end values are
        // assigned after the loop because the last frame rarely lands on 1.
        while(Time.time < startTime + timeToScale)
        {

            frac = (Time.time - startTime) / timeToScale;
            transform.localPosition = Vector3.Slerp(startPosition,targetPosition,frac);
            transform.localScale = Vector3.Slerp(startScale,endScale,frac);
            foreach (Button button in masks)
            {                
                button.setColor(Color.Lerp(Color.clear,button.image.color.setAlpha(finalAlpha),frac));                
            }
            yield return null;
        }
        transform.localPosition = targetPosition;
        transform.localScale = endScale;
        foreach (Button button in masks)
        {            
            button.setColor(button.image.color.setAlpha(finalAlpha));            
        }
        foreach (Button button in masks)
        {
            button.setPointerEvent(PointerEventType.PointerDown,()=>{
                returnPreview();
            },"back");
        }
        // Handled by the BackButtonPressed method below and removed when the return coroutine
        // starts.
        NotificationCenter.DefaultCenter.AddObserver(this,"BackButtonPressed");
        this.button.setPointerEvent(PointerEventType.PointerDown,()=>{
            returnPreview();
        },"back");
    }

    public void returnPreview()
    {
        button.removeAllPointerEvents();
        foreach (Button button in masks)
        {
            button.removeAllPointerEvents();
        }
        StartCoroutine(returnPreviewEnumerator());
     }

     IEnumerator returnPreviewEnumerator()
    {
        yield return null;
        NotificationCenter.DefaultCenter.RemoveObserver(this,"BackButtonPressed");
        float startTime = Time.time;
        // The return path interpolates world positions back to previousLocation, while the
        // expansion used local positions.
        Vector3 startPosition = transform.position;
        Vector3 finalPosition = previousLocation;
        Vector3 startScale = transform.localScale;
        Vector3 finalScale = previousScale;

        
        float frac = (Time.time - startTime) / timeToScale;
        const float finalAlpha = .9f;
        RectTransform rectTransform = transform as RectTransform;
        if(rectTransform != null)
        {
            rectTransform.anchorMin = previousAnchorMin;
            rectTransform.anchorMax = previousAnchorMax;
        }
        while(Time.time < startTime + timeToScale)
        {
            frac = (Time.time - startTime) / timeToScale;
            transform.position = Vector3.Slerp(startPosition,finalPosition,frac);
            transform.localScale = Vector3.Slerp(startScale,finalScale,frac);
            foreach(Button button in masks)
            {
                button.setColor(Color.Lerp(button.image.color.setAlpha(finalAlpha),Color.clear,frac));
            }
            yield return null;
        }
        foreach(Button button in masks)
        {
            button.removeAllPointerEvents();
            button.gameObject.SetActive(false);
        }
        transform.position = finalPosition;
        transform.localScale = previousScale;
        // previousParent is set only when expandPreview received a transform to attach to, and it
        // is nulled so a later expansion without one does not reparent.
        if(previousParent != null)
        {
            transform.SetParent(previousParent,true);
            previousParent = null;
            startTime = Time.time;
            frac = (Time.time - startTime) / 0.15f;
            transform.localPosition = localPosition;
        }
        // Applied after any reparenting, so the saved local position replaces the world position
        // the animation ended on.
        transform.localPosition = localPosition;
        // Re-arms the element so that a press expands it again with the same target, attach
        // transform and masks, and stops the market menu scroller.
        button.setPointerEvent(PointerEventType.PointerDown,()=>{
            expandPreview(expandPosition,transformToAttachTo,masks);
            ApplicationManager.instance.marketWindow.menuScroller.Velocity = Vector2.zero;
        },"accept");
        showingPreview = false;
        ApplicationManager.instance.setScreenRoationAbility(true);
    }

    /// <summary>
    /// Called by name through NotificationCenter for the observer registered at the end of the
    /// expansion.
    /// </summary>
    void BackButtonPressed(NotificationCenter.Notification notification)
    {
        returnPreview();
    }

   
}
