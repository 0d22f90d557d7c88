/*
 * Logs a fixed message when RestoreSnow is called and does nothing else.
 */
using UnityEngine;

public class ResetSnow : MonoBehaviour {

	public void RestoreSnow(){
		
		Debug.Log ("RESET SNOW EVENT CALLED FROM ANIMATION");
	}
}
