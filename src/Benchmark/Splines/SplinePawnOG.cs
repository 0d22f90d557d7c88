/*
 * Each frame, moves the object to a spline point chosen by Position, counted in segments, and
 * works in edit mode as well. It also derives a speed from the per-frame displacement and can turn
 * the object to face along the curve.
 */
using UnityEngine;

namespace Benchmark.Splines
{
	[ExecuteInEditMode]
    public class SplinePawnOG : MonoBehaviour
    {
		public BezierSpline Path;
		public float Position;
		public bool LookForward;

		public int PathPoints => (Path == null) ? 0 : Path.PointCount;

		public float Speed;
		private Vector3 Velocity;
		private Vector3 LastPosition;

		[ExecuteInEditMode]
		public void Update()
        {
            if (Path == null)
            {
				return;
            }

            LastPosition = transform.position;

			// Position / (PointCount - 1) maps segment units onto the spline's 0..1 range;
			// Position 2 on a 3-point path reaches the final anchor.
			Vector3 position = Path.GetPoint(Position / (Path.PointCount - 1));
			transform.position = position;

            Velocity = LastPosition - position;

			Speed = Velocity.magnitude / Time.deltaTime;

			if (LookForward)
            {
				// The look target is one unit ahead along the curve's normalized tangent at the
				// same parameter.
				transform.LookAt(position + Path.GetDirection(Position / (Path.PointCount - 1)));
			}
		}
    }
}
