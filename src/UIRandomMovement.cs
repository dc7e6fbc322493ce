/*
 * Drifts a UI element back and forth inside configured bounds while its uniform scale pulses.
 * Start picks a random +1 or -1 direction for x, y and scale, then a random position and scale
 * within the limits. Update reverses a direction once its value reaches a limit and then advances
 * each value by speed times frame time.
 */
using UnityEngine;

public class UIRandomMovement : MonoBehaviour
{
    public float xSpeed;
    public float ySpeed;
    public float scaleSpeed;

    public Vector2 xLimits;
    public Vector2 yLimits;
    public Vector2 scaleLimits;

    private int xDirection;
    private int yDirection;

    public int scaleDirection;

    private RectTransform rectTransform;

	void Start ()
    {
        // Integer Random.Range excludes the upper bound, so this yields 0 or 1, a coin flip for
        // each direction.
        int random = Random.Range(0, 2);

        if(random == 0)
        {
            xDirection = 1;
        }
        else
        {
            xDirection = -1;
        }

        random = Random.Range(0, 2);

        if (random == 0)
        {
            yDirection = 1;
        }
        else
        {
            yDirection = -1;
        }

        random = Random.Range(0, 2);

        if (random == 0)
        {
            scaleDirection = 1;
        }
        else
        {
            scaleDirection = -1;
        }
        
        // The cast yields null unless the object has a RectTransform, so this component belongs on
        // a UI element.
        rectTransform = transform as RectTransform;
        rectTransform.anchoredPosition = new Vector2(Random.Range(xLimits.x,xLimits.y), Random.Range(yLimits.x, yLimits.y));
        rectTransform.localScale = Vector3.one * Random.Range(scaleLimits.x, scaleLimits.y);
    }
	
	void Update ()
    {
		// Flipping only while still heading outward stops an overshoot from flipping back: at x
		// 101 with limit 100, the direction becomes -1, and the next frame leaves it alone.
		if(rectTransform.anchoredPosition.x >= xLimits.y && xDirection > 0)
        {
            xDirection *= -1;
        }
        if(rectTransform.anchoredPosition.x <= xLimits.x && xDirection < 0)
        {
            xDirection *= -1;
        }
        if (rectTransform.anchoredPosition.y >= yLimits.y && yDirection > 0)
        {
            yDirection *= -1;
        }
        if (rectTransform.anchoredPosition.y <= yLimits.x && yDirection < 0)
        {
            yDirection *= -1;
        }

        if(rectTransform.localScale.x >= scaleLimits.y && scaleDirection > 0)
        {
            scaleDirection *= -1;
        }
        if (rectTransform.localScale.y <= scaleLimits.x && scaleDirection < 0)
        {
            scaleDirection *= -1;
        }

        rectTransform.anchoredPosition = new Vector2(rectTransform.anchoredPosition.x + (xDirection * xSpeed * Time.deltaTime), rectTransform.anchoredPosition.y + (yDirection * ySpeed * Time.deltaTime));
        // Every axis grows or shrinks by the same amount, so the scale stays uniform.
        rectTransform.localScale += Vector3.one * scaleSpeed * Time.deltaTime * scaleDirection;
    }
}
