/*
 * Keeps a single persistent object that activates the Facebook SDK app session at startup and
 * again on every resume, initializing the SDK first when it is not yet ready.
 */
using Facebook.Unity;
using UnityEngine;

public class FacebookInit : MonoBehaviour
{
    public static FacebookInit instance;

    void Awake()
    {

        // The first instance survives scene loads, and any later copy destroys itself, so
        // activation is not repeated.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(this.gameObject);


            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(delegate { FB.ActivateApp(); });
            }
        }
        else
        {
            Destroy(this.gameObject);
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // pauseStatus is false when the app resumes.
        if (!pauseStatus)
        {
            if (FB.IsInitialized)
            {
                FB.ActivateApp();
            }
            else
            {
                FB.Init(delegate { FB.ActivateApp(); });
            }
        }
    }
}
