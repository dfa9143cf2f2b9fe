/*
 * Keeps one avatar object per online user under this object. AddUser instantiates the prefab as a
 * child, hands it the user and records it in a table keyed by user. The remove methods destroy
 * that child and drop the entry. Contract lays the recorded avatars out as a stack starting from a
 * shared offset.
 */
using UnityEngine;
using System.Collections.Generic;

public class AvatarClusterModule : ModuleContext
{
	public GameObject m_avatarPrefab;

	public Vector3 m_clusterOffset = Vector3.zero;

	public Vector3 m_stackedAvatarOffset = Vector3.one;

	/// <summary>
	/// Keyed by user, so AddUser skips a user who is already present instead of giving them a
	/// second avatar.
	/// </summary>
	private Dictionary<OnlineUser, AvatarModule> m_usersTable = new Dictionary<OnlineUser, AvatarModule>();

	public void AddUser(OnlineUser user) {
		if ( user != null && ! m_usersTable.ContainsKey( user ) ) {
			GameObject avatarModuleGo = Instantiate(m_avatarPrefab) as GameObject;

			avatarModuleGo.transform.parent = gameObject.transform;
			avatarModuleGo.transform.position = gameObject.transform.position;
			avatarModuleGo.transform.localScale = Vector3.one;
			
			AvatarModule avatarModule = avatarModuleGo.GetComponent<AvatarModule>();
			avatarModule.SetUser( user );

			m_usersTable.Add( user, avatarModule );
		}
	}

	public void AddUsers(List<OnlineUser> users) {
		foreach (OnlineUser user in users) {
			AddUser( user );
		}
	}

	public void RemoveUser(OnlineUser user) {
		if ( m_usersTable.ContainsKey( user ) ) {

			AvatarModule avatarMod = m_usersTable[user];
			if (avatarMod != null) {
				Destroy( avatarMod.gameObject );
			}
			m_usersTable.Remove( user );
		}
	}

	public void RemoveUsers(List<OnlineUser> users) {
		foreach (OnlineUser user in users) {
			RemoveUser( user );
		}
	}

	public void RemoveAllUsers() {
		if ( m_usersTable.Count > 0) {
			AvatarModule[] avatars = new List<AvatarModule>( m_usersTable.Values ).ToArray();

			foreach( AvatarModule avatar in avatars ) {
				if( avatar != null ) {
					Destroy( avatar.gameObject );
				}
			}

			m_usersTable.Clear();
		}
	}

	public void Expand() {
	}

	public void Contract() {
		int offsetCount = 0;
		foreach( AvatarModule avatarModule in m_usersTable.Values ) {
			// The nth avatar enumerated sits at m_clusterOffset plus n steps of
			// m_stackedAvatarOffset; with the default offsets the third one (n = 2) lands at (2,
			// 2, 2) locally.
			avatarModule.gameObject.transform.localPosition = m_clusterOffset + (  m_stackedAvatarOffset * offsetCount );
			offsetCount++;
		}
	}
}
