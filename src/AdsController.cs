/*
 * Keeps one ad controller alive across scene loads. Its ShowAds only turns on the blocker screen's
 * graphic raycaster and returns true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;

public class AdsController : MonoBehaviour
{
    System.Action AdsWatched, AdsSkipped, AdsFailed;
    
    //parameters for display the blocker screen while showing ADS
    [SerializeField] GameObject transparentBlocker;
    [SerializeField] GraphicRaycaster raycaster;

    [SerializeField] string androidGameID;
    [SerializeField] string appleGameID;
    public static AdsController instance { get; private set; }
    /// <summary>
    /// The first instance becomes the static instance and survives scene loads. Any later copy
    /// destroys its own GameObject.
    /// </summary>
    private void Awake() 
    {
        if(instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if(instance != this)
        {
            Destroy(gameObject);
        }
    }

    public bool ShowAds(string _adsId, System.Action _AdsWatched)
    {
        raycaster.enabled = true;
        return true;
    }
}
