/*
 * A and D step the object between lanes at x -2, 0 and 2, and it glides toward the chosen lane
 * each frame.
 */
using UnityEngine;

public class PosSwitcher : MonoBehaviour
{
	private float wpos;

	void Update()
	{
		if(Input.GetKeyDown(KeyCode.A))
		{
			if(wpos > 0){
				wpos = 0;
			}else{
				wpos = -2;
			}
		}

		if(Input.GetKeyDown(KeyCode.D))
		{
			if(wpos < 0){
				wpos = 0;
			}else{
				wpos = 2;
			}
		}
		// Each frame closes deltaTime*7 of the remaining gap, so it slows as it nears the lane.
		this.transform.position = Vector3.Lerp(this.transform.position,new Vector3(wpos, 0.5f, 0), Time.deltaTime*7);
	}
}
