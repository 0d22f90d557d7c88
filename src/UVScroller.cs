using UnityEngine;
using System;

/// <summary>
/// This will scroll a material texture over time; very simple but really nice for using on water materials.
/// Could also produce a neat cloud shadow effect as well.
/// </summary>
public class UVScroller : MonoBehaviour {
	public Vector2 scrollSpeed = Vector2.zero;
	public ScrollMethod scrollMethod;
	public AffectedTexture affectedTexture;
	
	private AffectedTexture _affectedTexture;
	private Mesh meshRef;
	private Material materialRef;
	private Vector2[] uvs;
	
	// this is the property that is affected when getting/setting the texture offset;
	// this is the _MainTex by default, but '_BumpMap' works great too
	private string textureString = "_MainTex";
	
	void  Start (){
		// .material gives this renderer its own material copy, so offset changes don't spread to
		// other objects sharing the asset.
		materialRef = GetComponent<MeshRenderer>().material;
		
		// .mesh likewise returns a per-object mesh instance, so rewriting its UVs leaves the
		// shared mesh asset untouched.
		meshRef = GetComponent<MeshFilter>().mesh;
		if (scrollMethod == ScrollMethod.MeshUVs) {
			uvs = new Vector2[meshRef.uv.Length];
			Array.Copy (meshRef.uv, uvs, meshRef.uv.Length);
			uvs = meshRef.uv;
		} 
	} 
		
	void  Update (){	
		// if the affectedTexture is changed, change the textureString to write to
		if (affectedTexture != _affectedTexture){
			_affectedTexture = affectedTexture;
			switch (_affectedTexture) {
				case AffectedTexture.Albedo:
					textureString = "_MainTex";
					break;
				case AffectedTexture.BumpMap:
					textureString = "_BumpMap";
					break;
			}
		}

		if (scrollMethod == ScrollMethod.MaterialOffset) {
			// this is the fastest method, but doesn't allow for the scrolling of both a _MainTex AND a _BumpMap simultaneously
			materialRef.SetTextureOffset(textureString, Time.time * scrollSpeed);
		} 
		// use this method, if you want to scroll both the _BumpMap and _MainTex at the same time
		else if (scrollMethod == ScrollMethod.MeshUVs) {
			// This path adds a per-frame step to the stored UVs, so the offset grows with elapsed
			// time. For example, speed (0.2, 0) over 5 seconds shifts UVs by 1.0.
			Vector2 uvOffset = scrollSpeed * Time.deltaTime;
			for (int i = 0; i < uvs.Length; i++) {
				uvs [i] += uvOffset;
			}
			// The UV array must be assigned back for the mesh to take the new coordinates.
			meshRef.uv = uvs;
		}
		// this allows scrolling of ONLY _MainTex AND the rotation of that texture
		// useful for whirlpools and other neat effects
		else {
			Transform transf = GetComponent<Transform>();
			// used fixed number here to get a better feel for what object velocity comes out:
			float scrollRate = 120; 
		
			// rotates all texture scrolling objects. Change positive/negative value to get opposite flow
			transf.root.Rotate(new Vector3(0, 0, scrollSpeed.x * Time.deltaTime * scrollRate));
		}
	} 
}
