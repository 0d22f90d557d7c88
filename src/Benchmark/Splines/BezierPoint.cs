using System;
using UnityEngine;

namespace Benchmark.Splines
{
	/// <summary>
	/// One anchor of a spline, with the handle before it (Control1) and the one after it (Control2).
	/// </summary>
	[Serializable]
	public class BezierPoint
	{
		public Vector3 Point;
		public Vector3 Control1;
		public Vector3 Control2;
		public BezierControlPointMode Mode;
	}
}
