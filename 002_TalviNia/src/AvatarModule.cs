/*
 * Renames its object after the given user and loads that user's picture into the AVATAR texture
 * element.
 */
using UnityEngine;

public class AvatarModule : ModuleContext 
{
    public void SetUser( OnlineUser user ) {
        gameObject.name = "Avatar : " + user.username + " : " + user.socialID;
        user.GetPicture( GetElement<UITexture>("AVATAR") );
    }
}
