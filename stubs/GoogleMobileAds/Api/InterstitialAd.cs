// Stand-in for Google Mobile Ads' interstitial (2.x API): an ad always loads, and Show() prints
// that it was shown, then raises opened and closed. An interstitial shows once; load another after.
using System;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class InterstitialAd
	{
		private readonly string adUnitId;
		private bool loaded;

		public event EventHandler<EventArgs> AdLoaded;
#pragma warning disable 0067 // never raised here: an ad always loads, and nobody leaves the app
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;
		public event EventHandler<EventArgs> AdLeftApplication;
#pragma warning restore 0067

		public InterstitialAd(string adUnitId) { this.adUnitId = adUnitId; }

		public void LoadAd(AdRequest request)
		{
			loaded = true;
			raise(AdLoaded);
		}

		public bool IsLoaded() { return loaded; }

		public void Show()
		{
			if (!loaded) return;
			loaded = false;
			Console.WriteLine("[Ads] interstitial " + adUnitId + " shown");
			raise(AdOpened);
			raise(AdClosing);
			raise(AdClosed);
		}

		public void Destroy() { loaded = false; }

		private void raise(EventHandler<EventArgs> e)
		{
			if (e != null) e(this, EventArgs.Empty);
		}
	}
}
