/*
 * Keeps a SplinePawn on the spline chosen by pathIndex, reassigning it each frame so an index set
 * in the inspector or by UpdateSplinePath takes effect.
 */
using UnityEngine;
using Benchmark.Splines;

public class SplinePathManager : MonoBehaviour {

	public SplinePawn splineScript;

	public int pathIndex;
	public BezierSpline[] splinePaths;

	void Update () {
		splineScript.Path = splinePaths [pathIndex];
	}

	public void UpdateSplinePath (int pathIndex) {
		this.pathIndex = pathIndex;
		splineScript.Path = splinePaths [pathIndex];
	}
}
