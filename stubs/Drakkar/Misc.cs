// Replacement for the studio's framework (Drakkar): debug log, screen ratio and the text box.
using UnityEngine;

namespace Drakkar
{
	public static class DDebug
	{
		public static void Log(object message)
		{
			Debug.Log(message);
		}
	}

	public static class DrakkarVideo
	{
		/// <summary>Screen.width / Screen.height equals ratio within 0.01.</summary>
		public static bool IsAspectRatio(float ratio)
		{
			return Screen.height > 0 && Mathf.Abs((float)Screen.width / Screen.height - ratio) < 0.01f;
		}
	}
}

namespace Drakkar.TextBox
{
	public class CCText : MonoBehaviour
	{
		public string Text;
	}
}
