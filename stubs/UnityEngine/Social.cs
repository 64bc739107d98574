// Stand-in for UnityEngine.Social and the UnityEngine.SocialPlatforms interfaces the game calls.
// The active platform is whatever a plugin makes active (Google Play Games here).
using System;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static partial class Social
	{
		public static ISocialPlatform Active { get; set; }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public partial interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportScore(long score, string board, Action<bool> callback);
	}

	public partial interface ILocalUser
	{
		bool authenticated { get; }
		void Authenticate(Action<bool> callback);
	}
}
