/*
 * A scene marker whose tag GetSceneSpawnNodeWithTag searches for.
 */
using UnityEngine;

public class SpawnNode : GameNode
{
  public string m_spawnTag;
}
