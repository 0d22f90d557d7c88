namespace Benchmark.Splines
{
	/// <summary>
	/// Free leaves both handles alone; Aligned keeps them on one line; Mirrored also keeps them at
	/// equal length.
	/// </summary>
	public enum BezierControlPointMode
	{
		Free,
		Aligned,
		Mirrored
	}
}
