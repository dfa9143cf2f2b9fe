/*
 * Holds one player's or friend's profile fields and loads their avatar picture on demand for
 * UITexture widgets. GetPicture uses the cached texture when there is one. Otherwise it starts a
 * single download through UserPictureDownloader, queues each widget that asks while that download
 * is pending, and shows a default avatar meanwhile. getUserPictureCallback later stores the
 * texture and applies it to every queued widget.
 */
using UnityEngine;
using System.Collections.Generic;

#region OnlineUser

public class OnlineUser 
{
	public enum eFriendType
	{
		None,
		SocialOnly,
		GameOnly,
		Both
	}

	public delegate OnlineUser OnlineUserFactory();

	public string username;
	protected bool hidden;

	public string socialID = null; // local only
	private Texture picture;

	private eFriendType m_friendType = eFriendType.None;

	public eFriendType FriendType
	{
		get { return m_friendType; }
		set { m_friendType = value; }
	}

	public OnlineUser() {}

    public static OnlineUser Factory() { return new OnlineUser(); }

	public bool Hidden
	{
		get { return hidden; }
		set { hidden = value; }
	}

	public string PictureURL
	{
		get { return picURL; }
		set { picURL = value; }
	}

	private string picURL; // locally stored

    public int CampaignLevel
    {
        get { return m_campaignLevel; }
        set { m_campaignLevel = value; }
    }
    private int m_campaignLevel = 0;

    /// <summary>
    /// Only the first call without a cached picture starts a download; later calls while
    /// loadPending is set just queue their widget. Each texture swap happens with the widget
    /// deactivated, then reactivated.
    /// </summary>
    public void GetPicture(UITexture postLoadTexture = null)
    {
        if (picture != null)
        {
            if (postLoadTexture != null)
            {
                postLoadTexture.gameObject.SetActive(false);
                postLoadTexture.mainTexture = picture; 
                postLoadTexture.gameObject.SetActive(true);
            }
		}
		else if (!loadPending)
	    {
            UserPictureDownloader.Instance.DownloadOrLoadUserPicture(picURL, socialID, getUserPictureCallback);
            if (postLoadTexture != null)
            {
                pendingLoadTextures.Add(postLoadTexture);
            }
            loadPending = true;
            if (postLoadTexture != null)
            {
                postLoadTexture.gameObject.SetActive(false);
                postLoadTexture.mainTexture = AssetManager.Instance.GetAsset("avatar_default", string.Empty) as Texture;
                postLoadTexture.gameObject.SetActive(true);
            }
		}
		else
		{
            if (postLoadTexture != null)
            {
                pendingLoadTextures.Add(postLoadTexture);
            }
            if (postLoadTexture != null)
            {
                postLoadTexture.gameObject.SetActive(false);
                postLoadTexture.mainTexture = AssetManager.Instance.GetAsset("avatar_default", string.Empty) as Texture;
                postLoadTexture.gameObject.SetActive(true);
            }
        }
    }
    private bool loadPending = false;

    /// <summary>
    /// Applies the texture to every queued widget still present, skipping destroyed ones that
    /// compare as null, then empties the queue so no widget is updated twice.
    /// </summary>
    private void getUserPictureCallback(Texture picture)
    {
        this.picture = picture;
        foreach (UITexture tex in pendingLoadTextures)
        {
            if (tex != null)
            {
                tex.gameObject.SetActive(false);
                tex.mainTexture = picture;
                tex.gameObject.SetActive(true);
            }
        }
        pendingLoadTextures.Clear();
    }

    List<UITexture> pendingLoadTextures = new List<UITexture>();
}

#endregion
