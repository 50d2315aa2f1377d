// Stand-in for the Audience Network ad SDK. The ad service is not rebuilt: a placement fills only when an ad
// was offered for it (NativeAd.OfferAd, called by the host on an option and by tests); else it answers no fill,
// as the network does offline. Images are blank sprites.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace AudienceNetwork
{
	public sealed class NativeAd : UnityEngine.Object, IDisposable
	{
		static Dictionary<string, string[]> offers = new Dictionary<string, string[]>();
		string placementId;

		public Action NativeAdDidLoad { get; set; }
		public Action<string> NativeAdDidFailWithError { get; set; }
		public Action NativeAdWillLogImpression { get; set; }
		public Action NativeAdDidClick { get; set; }

		public string Title { get; private set; }
		public string CallToAction { get; private set; }
		public string IconImageURL { get; private set; }
		public string CoverImageURL { get; private set; }
		public string AdChoicesImageURL { get; private set; }
		public Sprite IconImage { get; private set; }
		public Sprite CoverImage { get; private set; }
		public Sprite AdChoicesImage { get; private set; }

		public NativeAd(string placementId)
		{
			this.placementId = placementId;
		}

		/// <summary>Makes the network fill the placement with this ad from now on.</summary>
		public static void OfferAd(string placementId, string title, string callToAction)
		{
			offers[placementId] = new[] { title, callToAction };
		}

		public void LoadAd()
		{
			EngineLoop.Later(0.1f, () =>
			{
				if (destroyed)
					return;
				string[] ad;
				if (offers.TryGetValue(placementId, out ad))
				{
					Title = ad[0];
					CallToAction = ad[1];
					IconImageURL = "icon:" + ad[0];
					CoverImageURL = "cover:" + ad[0];
					AdChoicesImageURL = "adchoices:" + ad[0];
					if (NativeAdDidLoad != null)
						NativeAdDidLoad();
					if (NativeAdWillLogImpression != null)
						NativeAdWillLogImpression();
				}
				else if (NativeAdDidFailWithError != null)
					NativeAdDidFailWithError("No fill");
			});
		}

		public void RegisterGameObjectForImpression(GameObject gameObject, Button[] clickableButtons)
		{
			// A click counts for this ad only while its handler is on the object; a later registration replaces it.
			NativeAdHandler handler = gameObject.AddComponent<NativeAdHandler>();
			foreach (Button b in clickableButtons)
				b.onClick.AddListener(() => { if (handler != null && NativeAdDidClick != null) NativeAdDidClick(); });
		}

		public IEnumerator LoadIconImage(string url)
		{
			yield return null;
			IconImage = new Sprite { name = url };
		}

		public IEnumerator LoadCoverImage(string url)
		{
			yield return null;
			CoverImage = new Sprite { name = url };
		}

		public IEnumerator LoadAdChoicesImage(string url)
		{
			yield return null;
			AdChoicesImage = new Sprite { name = url };
		}

		public void Dispose()
		{
			destroyed = true;
		}
	}

	public sealed class NativeAdHandler : MonoBehaviour { }

	public class AdChoices : MonoBehaviour
	{
		public Image image;

		public void SetNativeAd(NativeAd nativeAd)
		{
			image.sprite = nativeAd.AdChoicesImage;
		}

		public void ResetNativeAd()
		{
			image.sprite = null;
		}
	}
}
