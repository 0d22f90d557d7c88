/*
 * Stores a chain of cubic Bezier segments as anchor points, each with an incoming handle Control1
 * and an outgoing handle Control2. Segment i runs from Points[i].Point through Points[i].Control2
 * and Points[i + 1].Control1 to Points[i + 1].Point. A global parameter t from 0 to 1 is spread
 * evenly across the segments. GetPoint and GetVelocity evaluate through the Bezier helpers and
 * convert the result into world space with the object's transform. Edits made through
 * SetControlPoint re-apply the anchor's mode so the two handles stay coupled.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Benchmark.Splines
{

	public class BezierSpline : MonoBehaviour
    {

		/// <summary>
		/// Control 1 selects the incoming handle, 2 the outgoing one, and any other value selects
		/// the anchor itself.
		/// </summary>
		public Vector3 GetControlPoint (int index, int control = -1) => 
		control == 1 ? Points[index].Control1 :
		control == 2 ? Points[index].Control2 :
		Points[index].Point;

		public List<BezierPoint> Points = new List<BezierPoint>();

		

		public int PointCount => Points.Count;
		
		


		public void SetControlPoint (int index, Vector3 point, int control = -1) {
			if (control == 1) {
				Points[index].Control1=point;
			} else if (control == 2) {
				Points[index].Control2 = point;
			}
			else {
				// Moving an anchor shifts both of its handles by the same delta, which keeps the
				// curve's shape around that anchor.
				Vector3 delta = point - Points[index].Point;
				Points[index].Control1 += delta;
				Points[index].Control2 += delta;
				Points[index].Point = point;
			}
			EnforceMode(index, control);
		}

		public BezierControlPointMode GetControlPointMode (int index) {
			return Points[index].Mode;
		}

		public void EnforceMode(int index, int control = -1)
        {
			BezierControlPointMode mode = Points[index].Mode;
			// Free anchors are left alone, and so are the first and last anchors, because each has
			// only one handle that affects the curve.
			if (mode == BezierControlPointMode.Free || index == 0 || index == Points.Count - 1) {
				return;
			}

			Vector3 enforcedTangent;
			Vector3 fixedTangent;

            // The handle that was just edited drives the other one; when the anchor itself was
            // moved (control -1), Control2 drives and Control1 is recomputed.
            if (control == 1)
            {
				enforcedTangent = Points[index].Control1;
				fixedTangent = Points[index].Control2;
			}
			else
            {
				enforcedTangent = Points[index].Control2;
				fixedTangent = Points[index].Control1;
			}
			Vector3 middle = Points[index].Point;
			// The opposite handle is placed on the far side of the anchor. With the anchor at the
			// origin and Control1 at (-1,0,0), Aligned mode keeps the other handle's length, so a
			// length of 3 gives (3,0,0); any other non-Free mode keeps the same length and gives
			// (1,0,0).
			Vector3 tangent = middle - enforcedTangent;
			if (mode == BezierControlPointMode.Aligned) {
				tangent = tangent.normalized * Vector3.Distance(middle, fixedTangent);
			}
			if (control == 1)
            {
				Points[index].Control2 = middle + tangent;
			}
			else
            {
				Points[index].Control1 = middle + tangent;
			}
		}


		public Vector3 GetPoint (float t) {
			int i;
			if (t>= 1f)
            {
				t = 1f;
				i = Points.Count - 2;
            }
			else
            {
				// Example with 4 points: t = 0.5 maps to 1.5, so segment 1 is used at local t 0.5.
				// A t of 1 or more is pinned to the end of the last segment, because (int)t would
				// otherwise point past it.
				t = Mathf.Clamp01(t) * (PointCount - 1);
				i = (int)t;
				t -= i;
			}
			
			return transform.TransformPoint(Bezier.GetPoint(Points[i].Point, Points[i].Control2, Points[i + 1].Control1, Points[i + 1].Point,t));
		}

		public Vector3 GetVelocity (float t) {
			int i;
			if (t >= 1f)
			{
				t = 1f;
				i = Points.Count - 2;
			}
			else
			{
				t = Mathf.Clamp01(t) * (PointCount - 1);
				i = (int)t;
				t -= i;
			}
			// Subtracting transform.position removes the translation that TransformPoint adds,
			// leaving the derivative rotated and scaled into world space.
			return transform.TransformPoint(Bezier.GetFirstDerivative(Points[i].Point, Points[i].Control2, Points[i + 1].Control1, Points[i + 1].Point, t))-transform.position;

		}

		public Vector3 GetDirection (float t) {
			return GetVelocity(t).normalized;
		}

		public void AddCurve(int atIndex) {
			// The new Free anchor sits one unit further along x than the last one, with handles
			// one unit to either side in z; from (2,0,0) it gives Control1 (3,0,1), Point (3,0,0)
			// and Control2 (3,0,-1).
			Vector3 point = Points[Points.Count-1].Point;
			Points.Add(new BezierPoint() { 
				Mode =BezierControlPointMode.Free});
			point.x++;
			point.z++;
			Points[Points.Count-1].Control1 = point;
			point.z--;
			Points[Points.Count-1].Point = point;
			point.z--;
			Points[Points.Count-1].Control2 = point;

		}

		public void DeleteCurve(int index=-1)
        {
			// At least two points always remain, so one segment can still be evaluated; after a
			// removal the new endpoints are set to Free to match the rule in EnforceMode.
			if (Points.Count <= 2)
				return;

			if (index==-1)
				index = Points.Count - 1;
			Points.RemoveAt(index);

			Points[0].Mode = BezierControlPointMode.Free;
			Points[Points.Count - 1].Mode = BezierControlPointMode.Free;
		}

		public void Reset()
        {

			// Leaves a single straight segment from (1,0,0) to (2,0,0) whose handles are offset
			// only in z.
			Points.Clear();
			Points.Add(new BezierPoint()
			{
				Control1 = new Vector3(1f, 0f, 1f),
				Point = new Vector3(1f, 0f, 0f),
				Control2 = new Vector3(1f, 0f, -1f),
				Mode =BezierControlPointMode.Free
			}); ;
			Points.Add(new BezierPoint()
			{
				Control1 = new Vector3(2f, 0f, 1f),
				Point = new Vector3(2f, 0f, 0f),
				Control2 = new Vector3(2f, 0f, -1f),
				Mode = BezierControlPointMode.Free
			});
		}

	}
}
