/// <summary>
/// How UVScroller moves a texture: by the material's offset, by the mesh's UVs, or by rotating the
/// object's root.
/// </summary>
public enum ScrollMethod {
	MaterialOffset,
	MeshUVs,
	Rotation
}
