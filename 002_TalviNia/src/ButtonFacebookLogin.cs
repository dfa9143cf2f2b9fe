using UnityEngine;

/// <summary>
/// Menu button that starts a social network login and, on the result, hides the window that owns it
/// and shows the configured success or failure window.
/// </summary>
public class ButtonFacebookLogin : MonoBehaviour
{
    public string OnLoginSuccessWindow;
    public string OnLoginFailedWindow;

    private GameObject go_OnLoginSuccessWindow;
    private GameObject go_OnLoginFailedWindow;
	
	// Use this for initialization
	void Start () {
        // Window names are resolved once here. GameObject.Find only finds active objects, so a
        // window that starts inactive is looked up by name under this button's root.
        if (!string.IsNullOrEmpty(OnLoginSuccessWindow))
        {
            GameObject go = GameObject.Find(OnLoginSuccessWindow) ?? ModuleContext.FindChild(transform.root, OnLoginSuccessWindow);
            if (go != null)
            {
                go_OnLoginSuccessWindow = go;
            }
            else
            {
                Debug.Log("Failed to find GameObject '" + OnLoginSuccessWindow + "'");
            }
        }
        if (!string.IsNullOrEmpty(OnLoginFailedWindow))
        {
            GameObject go = GameObject.Find(OnLoginFailedWindow) ?? ModuleContext.FindChild(transform.root, OnLoginFailedWindow);
            if (go != null)
            {
                go_OnLoginFailedWindow = go;
            }
            else
            {
                Debug.Log("Failed to find GameObject '" + OnLoginFailedWindow + "'");
            }
        }

        UIEventListener.Get(gameObject).onClick += new UIEventListener.VoidDelegate(ButtonPress);

        // Handlers are added on the shared OnlineManager until this button is destroyed, so they
        // fire for any login, not only ones started by this button.
        OnlineManager.Instance.loginSucceededEvent += new WWWCallHelper.CallResponse(loginSucceededEvent);
        OnlineManager.Instance.loginFailedEvent += new System.Action<string>(loginFailedEvent);
	}

    void OnDestroy()
    {
        if (Singleton<OnlineManager>.Exists)
        {
            OnlineManager.Instance.loginSucceededEvent -= loginSucceededEvent;
            OnlineManager.Instance.loginFailedEvent -= loginFailedEvent;
        }
    }

    public void ButtonPress(GameObject go)
    {
        // Clears the stored logged-out flag before logging in; 0 means not logged out.
        PlayerPrefs.SetInt("Logout", 0);
        OnlineManager.Instance.Login(typeof(FacebookSN));
    }

    private void loginSucceededEvent(object r, int error)
    {
        if (go_OnLoginSuccessWindow != null)
        {
            //The easiest way to find the window that owns us...
            GameObject parentWindow = gameObject.transform.parent.gameObject;
            if (parentWindow != null)
            {
                NGUITools.SetActive(parentWindow, false);
            }

            NGUITools.SetActive(go_OnLoginSuccessWindow, true);
        }
    }

    private void loginFailedEvent(string error)
    {
        if (go_OnLoginFailedWindow != null)
        {
            //The easiest way to find the window that owns us...
            GameObject parentWindow = gameObject.transform.parent.gameObject;
            if (parentWindow != null)
            {
                NGUITools.SetActive(parentWindow, false);
            }

            NGUITools.SetActive(go_OnLoginFailedWindow, true);
        }
    }
}
