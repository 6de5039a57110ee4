/*
 * Each Request names one image. DownloadImages starts the Download coroutine on the host, which
 * works through the requests in array order with one web request in flight at a time and yields
 * each frame while it runs. progress rises as it goes, and the callback gets this downloader after
 * the last request, whether or not every download succeeded. If the host's object is deactivated
 * or destroyed, the coroutine stops and the callback never comes.
 */
using System;
using System.Collections;
using System.Text;
using Data.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Systems.Networking
{
	// Downloads images into the AssetCache, one after the other, skipping those already cached at their version.
	public class ImageDownloader
	{
		public class Request
		{
			public string url { get; private set; }
			public string cacheKey { get; private set; }
			public int version { get; private set; }
			public JsonRequest postData { get; private set; }

			/// <summary>
			/// A GET of the url, or a POST of postData's JSON when there is one.
			/// </summary>
			public Request(string url, string cacheKey, int version, JsonRequest postData)
			{
				this.url = url;
				this.cacheKey = cacheKey;
				this.version = version;
				this.postData = postData;
			}
		}

		private Request[] m_Requests;
		private MonoBehaviour m_CoroutineHost;
		private Action<ImageDownloader> m_OnCompleteCB;

		/// <summary>
		/// From 0 to 1 over all the requests.
		/// </summary>
		public float progress { get; private set; }

		public ImageDownloader(Request[] requests, MonoBehaviour coroutineHost, Action<ImageDownloader> onCompleteCB)
		{
			m_Requests = requests;
			m_CoroutineHost = coroutineHost;
			m_OnCompleteCB = onCompleteCB;
		}

		public void DownloadImages()
		{
			m_CoroutineHost.StartCoroutine(Download());
		}

		private IEnumerator Download()
		{
			// With no requests the loop is skipped. StartCoroutine runs the routine up to its
			// first yield, so here the callback fires inside DownloadImages itself.
			for (int i = 0; i < m_Requests.Length; ++i)
			{
				Request request = m_Requests[i];
				// This is set before the cache check so that skipped images still move progress
				// on: the third of four requests starts at 2 / 4 = 0.5.
				progress = (float)i / m_Requests.Length;

				if (AssetCache.HasAsset(request.cacheKey, request.version))
				{
					continue;
				}

				UnityWebRequest webRequest;
				if (request.postData != null)
				{
					// Put attaches the JSON bytes as the request body, and the method is then
					// switched to POST.
					webRequest = UnityWebRequest.Put(request.url, Encoding.UTF8.GetBytes(request.postData.ToJson()));
					webRequest.method = "POST";
					webRequest.SetRequestHeader("Content-Type", "application/json");
				}
				else
				{
					webRequest = UnityWebRequest.Get(request.url);
				}

				UnityWebRequestAsyncOperation operation = webRequest.SendWebRequest();
				while (!operation.isDone)
				{
					// Halfway through the second of four images, progress is (1 + 0.5) / 4 =
					// 0.375.
					progress = (i + webRequest.downloadProgress) / m_Requests.Length;
					yield return null;
				}

				if (webRequest.result == UnityWebRequest.Result.Success)
				{
					AssetCache.SetAsset(request.cacheKey, request.version, webRequest.downloadHandler.data);
				}
				else
				{
					// A failure is only logged: the cache keeps whatever it held for this key, and
					// the loop moves on to the next request.
					Debug.LogWarning("ImageDownloader: " + request.url + ": " + webRequest.error);
				}
				webRequest.Dispose();
			}

			progress = 1f;
			m_OnCompleteCB?.Invoke(this);
		}
	}
}
