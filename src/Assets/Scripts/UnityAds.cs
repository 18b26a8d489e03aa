using UnityEngine;
using UnityEngine.Advertisements;

// Handle Unity Ads.
public class UnityAds : MonoBehaviour 
{
	public static UnityAds instance;

	// Store the UnityAds instance.
	void Start () 
	{
		instance = this;
	}

	// Shows an ad if the ad has loaded
	// and the user has ads turned on in the options menu.
	public void ShowAd()
	{
		if (Advertisement.IsReady() && PlayerPrefs.GetInt("ads", 1) == 1)
		{
			Advertisement.Show();
		}
	}

	// Update is called once per frame
	void Update () {
		
	}
}
