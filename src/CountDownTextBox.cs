using System;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using EnhancedUI;
using EnhancedUI.EnhancedScroller;
using UnityEngine.Events;

public class CountDownTextBox : MonoBehaviour
{
    /** The text box we're writing in **/
    public Text textBox;
    
    /** The time we're counting down to **/
    private DateTime targetTime;
    
    /** The method to execute when timer completes **/
    private UnityAction callBack;

    /** Text to prepend **/
    private string prefixText;

    /** Text to postfix **/
    private string postFixText;

    /** A coroutine to control our update **/
    private Coroutine updateRoutine;
    
    /**
     * Method that sets the target time for the text box.
     * 
     * parameters:
     * -----------
     * DateTime targetTime: the target time to count down to
     * UnityAction callBack: The method to call when timer ends
     * string prefixText: Text to prepend
     * string postFixText: Text to postfix
     * 
     * */
    public void setTargetTime(DateTime targetTime, UnityAction callBack = null, string prefixText = "", string postFixText = "")
    {
        this.targetTime = targetTime;
        this.callBack = callBack;
        this.prefixText = prefixText;
        this.postFixText = postFixText;

        if(updateRoutine != null)
        {
            StopCoroutine(updateRoutine);
        }

        if(targetTime != default(DateTime) && gameObject.activeInHierarchy)
        {
            updateRoutine = StartCoroutine(updateTime());
        }
    }

    /**
     * Method that clears the target time for the text box.
     * 
     * 
     * */
    public void clearTargetTime()
    {
        targetTime = default(DateTime);
        callBack = null;
        this.prefixText = string.Empty;
        this.postFixText = string.Empty;

        if(updateRoutine != null)
        {
            StopCoroutine(updateRoutine);
        }
    }

    /**
     * Method that updates the text counter
     * 
     * */
    private IEnumerator updateTime()
    {        
        TimeSpan timeSpan = targetTime - DateTime.Now;

        while(gameObject.activeSelf && timeSpan.TotalSeconds > 2)
        {
            timeSpan = targetTime - DateTime.Now;
            textBox.text = prefixText + timeSpan.ToReadableString() + postFixText;

            if(timeSpan.TotalSeconds > 1)
            {
                yield return new WaitForSeconds(1);
            }
        }

        if(timeSpan.TotalSeconds >= 0)
        {
            yield return new WaitForSeconds((float)timeSpan.TotalSeconds);
        }

        if(gameObject.activeSelf && callBack != null)
        {
            UnityAction completedCallBack = callBack;
            clearTargetTime();
            completedCallBack.Invoke();
        }
    }

    private void OnEnable()
    {
        if(targetTime != default(DateTime) && updateRoutine == null)
        {
            updateRoutine = StartCoroutine(updateTime());
        }   
    }


    private void OnDisable()
    {
        if(updateRoutine != null)
        {
            StopCoroutine(updateRoutine);
            updateRoutine = null;
        }
    }

}
