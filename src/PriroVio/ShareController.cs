using UnityEngine;

namespace PriroVio
{
	// Native share sheet. The desktop player has none: the shared link is kept and logged.
	public class ShareController : MonoBehaviour
	{
		public string LastSharedUrl { get; private set; }

		public void ShareUrl(string url, string title)
		{
			LastSharedUrl = url;
			Debug.Log(string.Format("Share \"{0}\": {1}", title, url));
		}
	}
}
