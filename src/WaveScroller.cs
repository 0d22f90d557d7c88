using UnityEngine;

/// <summary>
/// Scrolls layers at variable speeds for a multi layer effect
/// </summary>
public class WaveScroller : MonoBehaviour {
	public Vector2 scrollSpeed1 = Vector2.zero;
	public Vector2 scrollSpeed2 = Vector2.zero;
	
	private Material materialRef;
	
	void  Start (){
		materialRef = GetComponent<MeshRenderer>().material;
	} 
	
	void  Update (){
		// Both offsets come from Time.time, so the layers drift apart at a steady rate. The
		// material must expose _DetailAlbedoMap for the second layer to move.
		materialRef.SetTextureOffset("_MainTex", Time.time * scrollSpeed1);
		materialRef.SetTextureOffset("_DetailAlbedoMap", Time.time * scrollSpeed2);
	} 
}
