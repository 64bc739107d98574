// Stand-in for UnityEngine.WWW: a real HTTP GET (HttpClient), started at construction and
// yieldable in a coroutine (the frame loop waits while keepWaiting is true).
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace UnityEngine
{
	public partial class WWW : CustomYieldInstruction
	{
		private static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
		private readonly Task<string> request;

		public WWW(string url)
		{
			request = Task.Run(() => client.GetStringAsync(url));
		}

		public override bool keepWaiting { get { return !request.IsCompleted; } }

		/// <summary>Null while loading and after a success; the failure's message otherwise.</summary>
		public string error
		{
			get { return request.IsFaulted ? request.Exception.GetBaseException().Message : request.IsCanceled ? "timed out" : null; }
		}

		public string text { get { return request.IsCompletedSuccessfully ? request.Result : ""; } }
	}
}
