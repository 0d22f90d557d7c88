/*
 * Moves and turns the attached object toward a target after each frame's updates, with
 * frame-rate-scaled smoothing. Both offsets are kept in the target's local space, so when the
 * target turns, the wanted position and look point swing with it. The pose captured in Awake is
 * restored whenever the component is enabled and whenever Reset runs. The two Override methods
 * work backwards from the current pose to new offsets, so the camera can be placed by hand and
 * then keep that framing.
 */
using UnityEngine;

namespace Benchmark.Cameras
{

	public class FollowCamera : MonoBehaviour
	{
		#region Fields
		public Transform Target;

		[HideInInspector]
		public bool Follow;
		[HideInInspector]
		public Vector3 FollowOffset;
		[HideInInspector]
		public float FollowSmoothing;

		[HideInInspector]
		public bool LookAt;
		[HideInInspector]
		public Vector3 LookOffset;
		[HideInInspector]
		public float LookSmoothing;



        private Vector3 FollowPosition;
        private Vector3 LookAtPosition;
		private Quaternion LookRotation;


		private Vector3 InitialPosition;
		private Quaternion InitialRotation;

		#endregion

		#region API


        public void Awake()
        {
			InitialPosition = transform.position;
			InitialRotation = transform.rotation;
		}


		public void OnEnable()
        {
			// On the first enable this runs just after Awake and changes nothing; on later
			// re-enables it snaps the object back to its starting pose.
			transform.SetPositionAndRotation(InitialPosition, InitialRotation);
        }

		public void LateUpdate()
        {

            if (Target == null)
            {
				return;
            }


            if (Follow)
			{				
				FollowPosition = Target.position + (Target.rotation * FollowOffset);
				// Vector3.Lerp clamps its factor to 0..1, so smoothing 5 at 60 fps gives about
				// 0.083 and closes roughly 8% of the gap each frame, while a factor of 1 or more
				// jumps straight to FollowPosition.
				transform.position = Vector3.Lerp(transform.position, FollowPosition, Time.deltaTime * FollowSmoothing);

				Debug.DrawLine(transform.position, FollowPosition, Color.red);
			}
			if (LookAt)
			{
				LookAtPosition = Target.position + (Target.rotation * LookOffset);
				LookRotation = Quaternion.LookRotation((LookAtPosition - transform.position), Vector3.up);
				transform.rotation = Quaternion.Slerp(transform.rotation, LookRotation, Time.deltaTime * LookSmoothing);

				Debug.DrawLine(transform.position, LookAtPosition, Color.blue);

			}

		}

		

		/// <summary>
		/// Requires Target to be set, since its rotation and position are read without a check.
		/// </summary>
		public void OverrideFollowOffset()
        {
			// Where the camera stands now, in the target's space, so following keeps it there.
			FollowOffset = Quaternion.Inverse(Target.rotation) * (transform.position - Target.position);
        }


		public void OverrideLookOffset()
		{
			// The point the camera looks at now, at the target's distance, in the target's space.
			Vector3 lookPoint = transform.position + transform.forward * Vector3.Distance(transform.position, Target.position);
			LookOffset = Quaternion.Inverse(Target.rotation) * (lookPoint - Target.position);
		}

		public void Reset()
		{
			transform.SetPositionAndRotation(InitialPosition, InitialRotation);
		}
        #endregion

    }
}
