/*
 * Places the object on a spline every frame, in edit mode as well as in play mode, and records how
 * fast it moved. Position is measured in segments, from 0 at the first anchor to PointCount - 1 at
 * the last.
 */
using UnityEngine;

namespace Benchmark.Splines
{
	[ExecuteInEditMode]
    public class SplinePawn : MonoBehaviour
    {
		public BezierSpline Path;
		public float Position = 0f;
		public bool LookForward = false;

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

			

				// Dividing by PointCount - 1 turns segments into GetPoint's 0..1 parameter; on a
				// 4-point path, Position 1.5 becomes 0.5.
				Vector3 position = Path.GetPoint(Position / (Path.PointCount - 1));
				transform.position = position;

            // Velocity points from the new position back to the old one, but only its length is
            // used, as world units per second in Speed.
            Velocity = LastPosition - position;

			Speed = Velocity.magnitude / Time.deltaTime;
			

			if (LookForward)
            {
				transform.LookAt(position + Path.GetDirection(Position / (Path.PointCount - 1)));
			}
		}
    }


	

}
