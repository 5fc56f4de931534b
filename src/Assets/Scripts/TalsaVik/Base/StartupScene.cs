/*
 * Awake sets up logging, the splash image's aspect ratio, the tk2d platform, an immersive-mode
 * object and keep-screen-on before anything else runs. The Start coroutine then plays the intro
 * sound, tags its source as persistent, waits one frame, and starts loading the entry scene
 * asynchronously.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TaldaRio
{
	public class StartupScene : MonoBehaviour
	{
	    public UnityEngine.UI.Image SplashImage;

	    public void Awake ()
	    {
                // Initialize logging categories here because StartupScene will always be persistent
                PSLog.InitCategories();

                if (SplashImage)
                {
                    var aspect = SplashImage.GetComponent<UnityEngine.UI.AspectRatioFitter>();
                    // Copies the main camera's aspect onto the splash's fitter, so the image
                    // follows the screen's proportions.
                    if (aspect) aspect.aspectRatio = UnityEngine.Camera.main.aspect;
                }
                tk2dSystem.CurrentPlatform = ScreenUtils.CurrentScreenTk2dPlatform();
                Instantiate(Redirector.LoadResource("AndroidImmersiveMode"));
	        PriroVio.PSPluginController.KeepScreenAlwaysOn();
	    }

		/* Startup Queue
		 * Plays the intro sound and loads the entry scene
		 * */
		private System.Collections.IEnumerator Start()
		{
			AudioSource audioSource = PersistentSingleton<AudioManager, ReuseGameObject>.Instance.PlaySound("talsavik-intro", true, -1f, true);
			if (audioSource != null)
			{
				audioSource.tag = "audio.tag.persistent";
			}
			
			yield return null;
			
			SceneManager.LoadSceneAsync("EntryScene");
		}
	}
}
