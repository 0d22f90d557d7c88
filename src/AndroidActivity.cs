using UnityEngine;

/// <summary>
/// Asks the Unity player's current Android activity to run a method and returns its answer as a
/// boxed bool. Where there is no such activity, as on the PC, the answer is false.
/// </summary>
public class AndroidActivity {

	public object Call(string method)
	{
#if UNITY_ANDROID && !UNITY_EDITOR
		using (AndroidJavaClass player = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
		using (AndroidJavaObject activity = player.GetStatic<AndroidJavaObject>("currentActivity"))
		{
			return activity.Call<bool>(method);
		}
#else
		return false;
#endif
	}
}
