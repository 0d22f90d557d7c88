/// <summary>
/// The texture property that UVScroller offsets: _MainTex or _BumpMap.
/// </summary>
public enum AffectedTexture {
	Albedo,
	BumpMap
}
