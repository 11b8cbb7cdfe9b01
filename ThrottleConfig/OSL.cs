using System;

namespace ThrottleConfig
{
	/// <summary>
	/// The licence state. No licence can be validated on this build, so Y (not valid) is always
	/// true and the other fields stay empty.
	/// </summary>
	public class OSL
	{
		public static bool Y
		{
			get { return true; }
		}

		public static string g = "";
		public static int type = 0;
		public static DateTime dt = DateTime.MinValue;
		public static string s = "";
	}
}
