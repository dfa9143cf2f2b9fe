/*
 * Builds a level from the session's scene definition and extends it node by node for each prefab
 * group layer. Initialize finds the spawn points and layer anchors, sets up the skybox and music,
 * fills per-layer queues of node descriptions, preloads nodes, spawns the players and sets the
 * camera far clip. ActivateNextNode takes a description, gets a pooled or new scene node, joins it
 * to the end of the layer's chain and registers its gameplay event nodes in one list sorted by
 * distance. DeactivateNode returns the oldest node of a layer to the pool, and the distance
 * queries scan that sorted list.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Rules;
using GARLETOR;
using Audio;

/// <summary>
/// The LevelManager is responsible for managing the flow of scene nodes,
/// level progression, and updates to LevelManagerCallbacks.
/// </summary>
public class LevelManager : Singleton<LevelManager>
{
  ///////////////////////////////////////////////////////
  //  CONSTS/STRUCTS
  ///////////////////////////////////////////////////////
  private const int MAX_EVENT_NODES_PER_LEVEL = 500;
  
  ///////////////////////////////////////////////////////
  //  MEMBERS
  ///////////////////////////////////////////////////////

  private List<GameObject> m_players = new List<GameObject>();
  // Local references and info
  private CommonLevelManagerCallbacks m_callbacks = null;
  private GameObject m_mainPlayer = null;
  [HideInInspector]
  private Scene m_sceneDef = null;
  private CameraController m_cameraController = null;
  private SpawnNode[] m_sceneSpawnNodes = null;
  private int m_levelPrefabIndex = 0;
  
  /// <summary>
  /// Held as a float so that fractional increases add up; CurrentLevel truncates it. With level 1
  /// and increase 0.5, two prefab group changes give 1.5 (CurrentLevel 1) and then 2.0
  /// (CurrentLevel 2).
  /// </summary>
  private float m_level = 1f;
  private float m_levelIncrease = 0.5f;
  
  private GameObject m_skybox = null;
  
  // Level Node Pool
  private Dictionary<string, List<CommonSceneNode>>   m_levelNodePool           = new Dictionary<string, List<CommonSceneNode>>();
  /// <summary>
  /// Per-layer queue of node descriptions that ActivateNextNode consumes from the front. It is
  /// refilled by ExecuteLayer only when the layer's repeat count is -1.
  /// </summary>
  private Dictionary<PrefabGroupLayer, List<SceneNodeDescription >>  m_sceneNodeTable = new Dictionary<PrefabGroupLayer, List<SceneNodeDescription >>();
  /// <summary>
  /// Newest node activated on each layer, which is the tail of that layer's linked chain;
  /// GetFirstActiveSceneNode walks m_prev from here to reach the head.
  /// </summary>
  private Dictionary<PrefabGroupLayer, CommonSceneNode>              m_currentSceneNode = new Dictionary<PrefabGroupLayer, CommonSceneNode>();
  
  /// <summary>
  /// Anchor per layer that gives the position of the first node on the layer.
  /// </summary>
  private Dictionary<PrefabGroupLayer, LevelLayer>                   m_layerPositions = new Dictionary<PrefabGroupLayer, LevelLayer>();
  /// <summary>
  /// Prefab group of the last node activated per layer; ActivateNextNode compares against it to
  /// decide when to raise m_level.
  /// </summary>
  private Dictionary<PrefabGroupLayer, PrefabGroup>                  m_currentActivePrefabGroups = new Dictionary<PrefabGroupLayer, PrefabGroup>();
  /// <summary>
  /// Read by GetClosestSplineFromPosition.
  /// </summary>
  [HideInInspector]
  public List<Spline> m_activeSplines = new List<Spline>();
  /// <summary>
  /// Nodes taken from the pool per layer, in activation order.
  /// </summary>
  private Dictionary<PrefabGroupLayer, List<CommonSceneNode>>    m_activeSceneNodes = new Dictionary<PrefabGroupLayer,List<CommonSceneNode>>();

  /// <summary>
  /// While this is true, RegisterEventNodes skips its per-node sort, because Initialize sorts the
  /// whole list once after preloading.
  /// </summary>
  public bool SettingUpLevel = true;

  // Update Tracking
  public int CurrentLevel
  {
    get { return (int)m_level; }
  }
  
  // Player References
  public GameObject MainPlayer
  {
    get { return m_mainPlayer; }
  }
  public List<GameObject> Players
  {
    get { return m_players; }
  }
  
  // Scene Definition
  public Scene SceneDefinition
  {
    get { return m_sceneDef; }
  }

  // Gameplay Camera
  public CameraController GameplayCamera
  {
    get { return m_cameraController; }
  }
  
  ///////////////////////////////////////////////////////
  //  PUBLIC FUNCTIONS
  ///////////////////////////////////////////////////////

  public void Initialize(CommonLevelManagerCallbacks callbacks, string mainPlayerID)
  {
		// Set first so that the RegisterEventNodes calls made during preloading defer their
		// sorting.
		SettingUpLevel = true;
    m_callbacks = callbacks;
    
    // Get the scene definition
    m_sceneDef = RulesManager.Instance().GetByName<Scene>(Singleton<GameManager>.Instance.SessionData.sceneDefinitionName);
    // An early return here leaves no layers set up, so later ActivateNextNode calls return false.
    if (m_sceneDef == null)
    {
      Debug.LogError("<!> THERE IS NO SCENE DEFINITION NAME?!?!");
      return;
    }
    
    // Reset our incrementing EventNode ID
    m_incrementingEventNodeID = 0;
    
    // Find all of the SPAWN nodes for spawning objects
    m_sceneSpawnNodes = FindObjectsOfType(typeof(SpawnNode)) as SpawnNode[];
    
    // Find all the layer positions
    LevelLayer[] m_layerPositionsArr = FindObjectsOfType(typeof(LevelLayer)) as LevelLayer[];
    // FindObjectsOfType returns an empty array when nothing is found, so the Length test is the
    // one that catches an absent layer.
    if (m_layerPositionsArr == null || m_layerPositionsArr.Length == 0)
    {
      Debug.LogError("Could not find any layer positions");
      return;
    }
    foreach (LevelLayer layer in m_layerPositionsArr)
    {
      // Dictionary.Add throws if two LevelLayer objects name the same layer.
      m_layerPositions.Add(layer.m_prefabGroupLayer, layer);
    }
    
    // We need the main camera
    m_cameraController = FindObjectOfType(typeof(CameraController)) as CameraController;
    
    // Setup the level layers
    m_sceneDef.ResetRandomSeed();
    m_sceneDef.Reset();
    m_level = m_sceneDef.level;
    m_levelIncrease = m_sceneDef.levelIncrease;
    
    // Setup the skybox
    if (m_sceneDef.skybox != null
    && !string.IsNullOrEmpty(m_sceneDef.skybox.texture))
    {
      string prefab = m_sceneDef.skybox.prefab;
      if (string.IsNullOrEmpty(prefab))
      {
        // Default prefab used when the skybox has a texture but names no prefab.
        prefab = "SkyBox";
      }
      m_skybox = Instantiate(Singleton<AssetManager>.Instance.GetAsset(prefab)) as UnityEngine.GameObject;
      Skybox skybox = m_skybox.GetComponent<Skybox>();
      skybox.SetTexture(Singleton<AssetManager>.Instance.GetAsset(m_sceneDef.skybox.texture, "Textures/") as UnityEngine.Texture);
      skybox.SetAtlas(Singleton<AssetManager>.Instance.GetAsset(m_sceneDef.skybox.atlas, "Textures/") as UnityEngine.Texture);
    }
    
    // Setup the music trigger list
    if (m_sceneDef.musicTrigger != null)
    {
      AudioManager.Instance.AddMusicTrigger(m_sceneDef.musicTrigger);
    }
    
    // Setup the level layer stacks
    List<PrefabGroupLayer> layers = m_sceneDef.GetLayers();
    foreach (PrefabGroupLayer layer in layers)
    {
      // Every layer returned by GetLayers gets an entry in all three dictionaries, so the indexers
      // used later do not miss. A duplicate layer would make Add throw. The table entry is null
      // only until the next line replaces it.
      m_currentSceneNode.Add(layer, null);
      m_sceneNodeTable.Add(layer, null);
      m_currentActivePrefabGroups.Add(layer, null);
      m_sceneNodeTable[layer] = m_sceneDef.ExecuteLayer(layer);
      
      // Reset instancing values of the given prefab
      foreach (SceneNodeDescription snd in m_sceneNodeTable[layer])
      {
        foreach (SpawnPolicy sp in snd.prefabGroupPointer.instanceSpawnPolicyList)
        {
          // Resets the per-instance spawn policy state of every prefab group the layer's
          // descriptions point to, before any node uses those policies.
          sp.ResetInstanceValues();
        }
      }
    }
    
    // Preload the appropriate amount of nodes into the level layers
    foreach (PrefabGroupLayer layer in layers)
    {
      // Makes preloadCount attempts per layer. Failed attempts are not retried, so a layer can end
      // up with fewer nodes.
      ActivateNextNode(layer, m_sceneDef.preloadCount);
    }
    
    // These nodes need to be sorted by distance for efficient checking
    m_eventNodeByDistance.Sort(eventNodeComparer);
    
    // Player Setup
    List<PlayerSpawn> players = m_sceneDef.playerSpawnList;
    
    // Main player
    foreach (PlayerSpawn ps in players)
    {
      // The spawn name is upper-cased before the comparison, so mainPlayerID must already be upper
      // case. The spawn also needs an entry in the session's character data. Only the first match
      // is spawned.
      if (ps.player.ToUpper().Equals(mainPlayerID)
      && Singleton<GameManager>.Instance.SessionData.characterData.ContainsKey(ps.player))
      {
        GameObject player = GetCallbacks<CommonLevelManagerCallbacks>().SpawnPlayer(ps);
        GetCallbacks<CommonLevelManagerCallbacks>().SetupPlayer(ps, player);
        
        m_mainPlayer = player;
        GetCallbacks<CommonLevelManagerCallbacks>().SetupMainPlayer(ps, m_mainPlayer);
        player.GetComponent<EntityController>().OnPlayerSpawned(null);
        
        m_players.Add(player);
        break;
      }
    }
    // This return also skips the other players, OnEnterGameScene, the camera setup and the event
    // subscriptions, and it leaves SettingUpLevel true.
    if (m_mainPlayer == null)
    {
      Debug.LogError("Scene must have a main player defined");
      return;
    }
    
    // Other players
    foreach (PlayerSpawn ps in players)
    {
      // Spawns every other spawn entry that has character data. An entry whose upper-cased name
      // equals the main ID is skipped here, even if it was not the one spawned above.
      if (Singleton<GameManager>.Instance.SessionData.characterData.ContainsKey(ps.player)
      && !ps.player.ToUpper().Equals(mainPlayerID))
      {
        GameObject player = GetCallbacks<CommonLevelManagerCallbacks>().SpawnPlayer(ps);
        GetCallbacks<CommonLevelManagerCallbacks>().SetupPlayer(ps, player);
        GetCallbacks<CommonLevelManagerCallbacks>().SetupNonUserPlayer(ps, player);
        player.GetComponent<EntityController>().OnPlayerSpawned(null);
        m_players.Add(player);
      }
    }
  
    GetCallbacks<CommonLevelManagerCallbacks>().OnEnterGameScene();
    
		float fogStart, fogEnd;
    // Fog values are computed here only to derive the fallback far clip.
    GetFogStartAndEnd(out fogStart, out fogEnd);
    
    // A value of -1 asks for an automatic far clip of fog end plus 10. For example, with fogEnd
    // 120 at quality 0 the fog end is capped at 75, which gives a far clip of 85.
    if (m_sceneDef.farClipPlane != -1.0f)
    {
      Singleton<LevelManager>.Instance.GameplayCamera.camera.farClipPlane = m_sceneDef.farClipPlane;
    }
    else
    {
      Singleton<LevelManager>.Instance.GameplayCamera.camera.farClipPlane = fogEnd + 10;
    }
    
    // Each Initialize call adds one more subscription to these events.
    GetCallbacks<CommonLevelManagerCallbacks>().OnLevelComplete += GetCallbacks<CommonLevelManagerCallbacks>().levelEvent_OnLevelComplete;
    GetCallbacks<CommonLevelManagerCallbacks>().OnLevelStart += GetCallbacks<CommonLevelManagerCallbacks>().levelEvent_OnLevelStart;
    
		// Cleared after preloading, so nodes activated from now on sort their own range of event
		// nodes when they register.
		SettingUpLevel = false;
    
		string output = string.Format("Starting Gameplay: Quality: {0} farClip: {1}",
		                              QualitySettings.GetQualityLevel(), Singleton<LevelManager>.Instance.GameplayCamera.camera.farClipPlane);
		Debug.Log(output);
  }
  
  public void StartLevel()
  {
    // Invokes the event directly, so Initialize must already have subscribed a handler to it.
    GetCallbacks<CommonLevelManagerCallbacks>().OnLevelStart();
    foreach (GameObject player in Players)
    {
      RulesHandle rulesHandle = player.GetComponent<RulesHandle>();
      if (rulesHandle != null)
      {
        rulesHandle.FireEvent("level_start", player, player);
      }
    }
  }
  
  public void ActivateNextNode(PrefabGroupLayer layer, int count)
  {
    // The return value is ignored, so this always makes count attempts.
    for (int index = 0; index < count; index++)
      ActivateNextNode(layer);
  }

  /// <summary>
  /// Returns false when the layer is unknown, when its queue is empty and the layer does not
  /// repeat, or when no remaining description yields a node.
  /// </summary>
  public bool ActivateNextNode(PrefabGroupLayer layer)
  {
    // This function will execute the layer if reuseLastPrefab == false and the stack is empty   
    if (!m_sceneNodeTable.ContainsKey(layer))
    {
      return false;
    }

    List<SceneNodeDescription> stack = m_sceneNodeTable[layer];
    if (stack.Count == 0)
    {
      // A repeat count of -1 means the layer repeats without end, so a fresh set of descriptions
      // is generated.
      if (m_sceneDef.GetLayerRepeatCount(layer) == -1)
      {
        m_sceneNodeTable[layer] = m_sceneDef.ExecuteLayer(layer);
        stack = m_sceneNodeTable[layer];
      }
      else
      {
        return false;
      }
    }

    // Create the new SceneNode
    SceneNodeDescription sceneNodeDesc = null;
    CommonSceneNode sceneNode = null;
    // Descriptions whose prefab cannot be loaded are discarded, and the next one is tried. This
    // can drain the queue completely.
    while (stack.Count > 0)
    {
      sceneNodeDesc = stack[0];
      stack.RemoveAt(0);
      
      sceneNode = ReuseSceneNode(sceneNodeDesc.prefabName);
      if (sceneNode != null)
        break;

      Debug.LogWarning("Found an invalid prefab: " + sceneNodeDesc.prefabName);
    }

    if (sceneNode == null)
    {
      return false;
    }
    
    // This index keeps counting across all layers.
    sceneNode.m_index = m_levelPrefabIndex++;
    
    // Add this to our active scene nodes list
    if (!m_activeSceneNodes.ContainsKey(layer))
    {
      m_activeSceneNodes.Add(layer, new List<CommonSceneNode>());
    }
    m_activeSceneNodes[layer].Add(sceneNode);

    // Now we can setup links
    CommonSceneNode prev = m_currentSceneNode[layer];
    // The new node becomes the layer's tail and is tagged with its layer. DeactivateNode and
    // RegisterEventNodes both depend on that m_layer value.
    if (m_currentSceneNode[layer] == null
    || m_currentSceneNode[layer] != sceneNode)
    {
      m_currentSceneNode[layer] = sceneNode;
      sceneNode.m_layer = layer;
    }

    // Calculate the position of the new node or place it behind the local level zero point
    Vector3 newNodeWorldPos = m_layerPositions[layer].transform.position;
    if (prev != null)
    {
      prev.m_next = sceneNode;
      sceneNode.m_prev = prev;

      // Calculate the new rotation? for XZ slide, follow the forward vector?
      Transform anchor = prev.GetLastControlPoint(0);
      Transform otherAnchor = sceneNode.GetFirstControlPoint(0);
      Vector3 eval = anchor.forward;
      Vector3 otherEval = otherAnchor.forward;
      eval.y = 0.0f;
      otherEval.y = 0.0f;
      float angle = Vector3.Angle(eval, otherEval);
      Vector3 cross = Vector3.Cross(otherEval, eval);
      if (cross.y < 0)
      {
        angle = -angle;
      }
      sceneNode.transform.Rotate(transform.up, angle);

      // The XZ calculation
      newNodeWorldPos = prev.GetLastControlPoint(0).transform.position;
      newNodeWorldPos -= sceneNode.GetFirstControlPoint(0).transform.position - sceneNode.transform.position;
    }
    sceneNode.transform.position = newNodeWorldPos;

    // Update the level counter
    if (m_currentActivePrefabGroups[layer] != sceneNodeDesc.prefabGroupPointer)
    {
      m_level += m_levelIncrease;
    }
    sceneNode.SetSpawnPolicyList(sceneNodeDesc.prefabGroupPointer.instanceSpawnPolicyList);
    sceneNode.SetCameraPolicList(sceneNodeDesc.prefabGroupPointer.cameraPolicyList);
    sceneNode.musicTrigger = sceneNodeDesc.prefabGroupPointer.musicTrigger;
    m_currentActivePrefabGroups[layer] = sceneNodeDesc.prefabGroupPointer;
    
    // Must run after m_layer is set, because only GAMEPLAY nodes register event nodes.
    RegisterEventNodes(sceneNode);
    
    return true;
  }
  
  public void DeactivateNode(PrefabGroupLayer layer)
  {
    // Recycles the oldest node on the layer, which is the head of its chain.
    DeactivateNode(GetFirstActiveSceneNode(layer));
  }
  
  public void DeactivateNode(CommonSceneNode node)
  {
    if (node != null)
    {
      RecycleSceneNode(node);
      m_activeSceneNodes[node.m_layer].Remove(node);
    }
  }
  
  public SpawnNode GetSceneSpawnNodeWithTag(string tag)
  {
    SpawnNode sn = null;

    // Returns the first spawn node whose tag matches, or null if none does.
    foreach (SpawnNode node in m_sceneSpawnNodes)
    {
        if (node.m_spawnTag.Equals(tag))
        {
            sn = node;
            break;
        }
    }

    return sn;
  }
  
  ///////////////////////////////////////////////////////
  //  PRIVATE FUNCTIONS
  ///////////////////////////////////////////////////////

	private void GetFogStartAndEnd(out float fogStart, out float fogEnd)
	{
		fogStart = m_sceneDef.fogStart;
		fogEnd   = m_sceneDef.fogEnd;
		// At quality level 0 the fog end is capped at 75 while keeping the start/end ratio. For
		// example, start 40 and end 150 give a ratio of about 0.267, which becomes end 75 and
		// start 20.
		if (QualitySettings.GetQualityLevel() == 0)
		{
			// Lets pull the end a little closer and maintain the ratio
			float maxDist = 75.0f;
			float ratio = fogStart / fogEnd;
			fogEnd = Mathf.Min(maxDist, fogEnd);
			fogStart = fogEnd * ratio;
		}
	}

  /// <summary>
  /// Loads the prefab from "Level/", instantiates it and adds it to the pool. It then applies fog
  /// settings, applies low-quality reductions and removes the Animators. Returns null for an empty
  /// name, a missing asset or an instance without a CommonSceneNode.
  /// </summary>
  private CommonSceneNode CreateSceneNode(string prefabName)
  {
    CommonSceneNode sceneNode = null;
    if (!string.IsNullOrEmpty(prefabName))
    {
      UnityEngine.Object prefab = Singleton<AssetManager>.Instance.GetAsset( prefabName, "Level/");
      if (prefab == null)
      {
        return null;
      }

      UnityEngine.GameObject instance = Instantiate(prefab) as UnityEngine.GameObject;
      sceneNode = instance.GetComponent<CommonSceneNode>();
      if (sceneNode == null)
      {
        Debug.LogError("<!> Why does asset ... " + prefab.name + " not have a SceneNode.cs component?");
        Destroy(instance);
        return null;
      }

      // The new node joins the pool here; ReuseSceneNode marks it occupied right after.
      if (!m_levelNodePool.ContainsKey(prefabName))
      {
        m_levelNodePool.Add(prefabName, new List<CommonSceneNode>());
      }
      m_levelNodePool[prefabName].Add(sceneNode);
      
      // Setup fog
			// Calculate the appropriate values for fog
			float fogStart, fogEnd;
      GetFogStartAndEnd(out fogStart, out fogEnd);

			// The fog colour is read as four comma-separated floats in invariant culture, for
			// example "0.5,0.6,0.7,1". Fewer than four parts makes the indexing throw.
			string[] rgba = m_sceneDef.fogColor.Split(new char[] { ',' });
			Color fogColor = new Color( Convert.ToSingle(rgba[0], CultureInfo.InvariantCulture), Convert.ToSingle(rgba[1], CultureInfo.InvariantCulture), Convert.ToSingle(rgba[2], CultureInfo.InvariantCulture), Convert.ToSingle(rgba[3], CultureInfo.InvariantCulture) );

      Renderer[] levelMeshRenderers = instance.GetComponentsInChildren<Renderer>();
      foreach (Renderer r in levelMeshRenderers)
			{
				// At the lowest quality level, objects whose names start with "rocks" or "light"
				// are switched off.
				if (QualitySettings.GetQualityLevel() == 0)
				{
					if (r.gameObject.name.StartsWith("rocks"))
					{
						r.gameObject.SetActive( false );
					}
					if (r.gameObject.name.StartsWith("light"))
					{
						r.gameObject.SetActive( false );
					}
				}

        // Only the first DetailFog material on each renderer gets a shader switcher. Its
        // lodDistance is max(65, 0.4 × fogEnd): fogEnd 200 gives 80, and fogEnd 75 gives 65.
        bool fogSwapFlag = false;
				foreach (Material m in r.materials)
				{
          if (m.HasProperty("_FogStart"))
          {
            m.SetFloat("_FogStart", fogStart);
            m.SetFloat("_FogEnd", fogEnd);
            m.SetColor("_FogColor", fogColor);
          }
          
          if (!fogSwapFlag && m.shader.name.Contains("GARLETOR/DetailFog"))
          {
            fogSwapFlag = true;
            DynamicShaderLOD lodSwitcher = r.gameObject.AddComponent( "DynamicShaderLOD" ) as DynamicShaderLOD;
            lodSwitcher.fullShader = m.shader;
            lodSwitcher.reducedShader = Shader.Find("GARLETOR/FlatFog");
            lodSwitcher.lodDistance = Math.Max(65.0f, fogEnd * 0.4f);
          }
        }
			} // END foreach fog
      
      // Remove the animations from the newly instantiated object
      Animator[] animators = instance.GetComponentsInChildren<Animator>() as Animator[];
      // Unity carries out Destroy at the end of the frame, so these Animators are still present
      // for the rest of this frame.
      foreach (Animator anim in animators)
        Destroy(anim);
    }

    return sceneNode;
  }
  
  /// <summary>
  /// Takes the first unoccupied pooled instance of the prefab, or creates a new one. It then resets
  /// the node, marks it occupied and activates it.
  /// </summary>
  private CommonSceneNode ReuseSceneNode(string prefabName)
  {
    CommonSceneNode availableSceneNode = null;
    
    // The pool key is created even when creating the node later fails.
    if (!m_levelNodePool.ContainsKey(prefabName))
    {
      m_levelNodePool.Add(prefabName, new List<CommonSceneNode>());
    }

    foreach (CommonSceneNode csn in m_levelNodePool[prefabName])
    {
      if (!csn.m_occupied)
      {
        availableSceneNode = csn;
        break;
      }
    }
    
    if (availableSceneNode == null)
    {
      availableSceneNode = CreateSceneNode(prefabName);
    }

    if (availableSceneNode != null)
    {
      availableSceneNode.Reuse();
      availableSceneNode.m_occupied = true;
      availableSceneNode.gameObject.SetActive(true);
    }
    else
    {
      Debug.LogWarning("availableSceneNode is null!");
    }
    
    return availableSceneNode;
  }
  
  /// <summary>
  /// Detaches the node from both neighbours, so a head removal leaves the next node as the new
  /// head. It then returns the node to the pool and removes its event nodes from the distance list.
  /// </summary>
  private void RecycleSceneNode(CommonSceneNode node)
  {
    if (node.m_next != null)
    {
      node.m_next.m_prev = null;
    }
    if (node.m_prev != null)
    {
      node.m_prev.m_next = null;
    }
    node.m_next = null;
    node.m_prev = null;
    
    node.Recycle();
    node.m_occupied = false;
    node.gameObject.SetActive(false);
    
    UnregisterEventNodes(node);
  }
  
  /// <summary>
  /// Walks backwards from the layer's tail to the head. It logs and returns null when the layer has
  /// no current node.
  /// </summary>
  public CommonSceneNode GetFirstActiveSceneNode(PrefabGroupLayer layer)
  {
    CommonSceneNode node = null;
    if (m_currentSceneNode != null)
    {
      node = m_currentSceneNode[layer];
      if (node != null)
      {
        // Careful not to set node=node.m_prev in the for-loop (screws your indexers)
        while (node.m_prev != null)
        {
          node = node.m_prev;
        }
      }
      else
      {
        Debug.LogError("No valid scene nodes for layer: " + layer);
      }
    }

    return node;
  }
  
  public Vector3 GetLevelLayerStartingPosition(PrefabGroupLayer layer)
  {
    if (m_layerPositions.ContainsKey(layer))
    {
      return m_layerPositions[layer].transform.position;
    }
    return Vector3.zero;
  }
  
  /// <summary>
  /// Finds the nearest control point by squared distance across all active splines. The last
  /// control point of each spline is never considered. Both outputs are null when no spline has two
  /// or more points.
  /// </summary>
  public void GetClosestSplineFromPosition(Vector3 position, out Spline spline, out Transform node)
  {
    Spline targetSpline = null;
    Transform targetNode = null;
    float magnitude = 0.0f;
    
    foreach (Spline splineData in m_activeSplines)
    {
	    for (int i = 0; i < splineData.m_controlPoints.Length - 1; i++)
	    {
	      float newMagnitude = Vector3.SqrMagnitude(splineData.m_controlPoints[i].position - position);
	      if (targetNode == null || newMagnitude < magnitude)
	      {
	        targetSpline = splineData;
	        targetNode = splineData.m_controlPoints[i];
	        magnitude = newMagnitude;
	      }
	    }
    }
    
    spline = targetSpline;
    node = targetNode;
  }
  
  ///////////////////////////////////////////////////////
  //  EventNode Management
  ///////////////////////////////////////////////////////
  
  private class EventNodeComparer : IComparer<EventNode>
  {
    public EventNodeComparer() {}
    
    /// <summary>
    /// Orders event nodes by ascending distance.
    /// </summary>
    public int Compare( EventNode x, EventNode y )
    {
        if ( x.dist > y.dist )
            return 1;
        else if ( x.dist < y.dist )
            return -1;
        else
            return 0;
    }
  }
  
  private static EventNodeComparer eventNodeComparer = new EventNodeComparer();
  /// <summary>
  /// Holds the event nodes of all GAMEPLAY nodes in one list, kept in ascending distance order.
  /// </summary>
  private List<EventNode> m_eventNodeByDistance = new List<EventNode>(MAX_EVENT_NODES_PER_LEVEL);
  /// <summary>
  /// Running total of the spline lengths of the GAMEPLAY nodes registered so far; each new node's
  /// event distances start from it.
  /// </summary>
  private float m_accumulatedSplineDistance = 0.0f;
  private int m_incrementingEventNodeID = 0;
  
  public void RegisterEventNodes(CommonSceneNode sceneNode)
  {
    // These items within a prefab are strictly sorted and it is safe to make this assumption
    if (sceneNode.m_layer == PrefabGroupLayer.GAMEPLAY)
    {
      sceneNode.DistanceValue = m_accumulatedSplineDistance;
      Spline currentSpline = null;
      int lastEventNodeIndex = m_eventNodeByDistance.Count;

      foreach (CommonSceneNode.LaneData lane in sceneNode.m_laneData)
      {
        if (lane == null)
          continue;

        Spline spline = lane.splinePath;
        // The spline of the first non-null lane is the one whose length advances the running
        // total.
        if (currentSpline == null)
          currentSpline = spline;
  
        foreach (CommonSceneNode.LaneData.EventNodeData ned in lane.eventNodes)
        {
          float dist = m_accumulatedSplineDistance;
          // splinePercentage is a percentage of the lane spline. For example, accumulated 300,
          // percentage 25 and PathLength 80 give a distance of 320.
          dist += ned.splinePercentage * .01f * spline.PathLength;

          ned.eventNode.m_ID = m_incrementingEventNodeID++;
          ned.eventNode.dist = dist;
          m_eventNodeByDistance.Add(ned.eventNode);

          m_callbacks.RegisterEventNodeCallback(ned, spline);
        }
      }
      
      // Sort by distance for efficient checking
      if (!SettingUpLevel)
			{
				// Sorts only the newly appended range. Because the running total only grows, the
				// new distances come after the earlier ones, so the whole list stays ordered.
				m_eventNodeByDistance.Sort(lastEventNodeIndex, m_eventNodeByDistance.Count - lastEventNodeIndex, eventNodeComparer);
			}
      
      if (currentSpline != null)
      {
        m_accumulatedSplineDistance += currentSpline.PathLength;
      }
    }
  }
  
  public void UnregisterEventNodes(CommonSceneNode sceneNode)
  {
    // These items within a prefab are strictly sorted and it is safe to make this assumption
    int numLanes = sceneNode.GetLaneCount();
    for (int laneIndex = 0; laneIndex < numLanes; ++laneIndex)
    {
      CommonSceneNode.LaneData lane = sceneNode.GetLaneData(laneIndex);
      if (lane == null)
        continue;
      
      foreach (CommonSceneNode.LaneData.EventNodeData ned in lane.eventNodes)
      {
        // Removal is by reference and scans the list once for each node.
        m_eventNodeByDistance.Remove(ned.eventNode);
      }
    }
  }
  
  public void ClearEventNodeTriggersInDistRange(GameObject affected, float distMin, float distMax, string eventTrigger)
  {
    // A distMax of -1 means there is no upper bound. Both bounds are strict, so nodes exactly at
    // distMin or distMax are left untouched.
    if (distMax == -1.0f)
    {
      distMax = float.MaxValue;
    }
    
    for (int index = 0; index < m_eventNodeByDistance.Count; ++index)
    {
      EventNode node = m_eventNodeByDistance[index];
      if (node.dist > distMin && node.dist < distMax)
      {
        node.ClearTriggeredEventsByName(affected, eventTrigger);
      }
      else if (node.dist > distMax)
      {
        // Since the list is sorted, nothing after the first node past distMax can be in range.
        break;
      }
    }
  }
  
  /// <summary>
  /// Collects the nodes from searchIndex onward whose distance has been reached and that have not
  /// yet fired eventName for eventParent. It returns the index at which to resume next time. For
  /// example, with distances 10, 20 and 30, distance 25 and searchIndex 0, the nodes at 10 and 20
  /// are checked and 2 is returned.
  /// </summary>
  public int EventNodeDistanceCheck(GameObject eventParent, string eventName,
                                    float distance,
                                    int searchIndex, out List<EventNode> eventNodes)
  {
    // If there are no nodes, return a valid range such that searchIndex < m_eventNodeByDistance.Count
    eventNodes = new List<EventNode>();
    for (int index = searchIndex; index < m_eventNodeByDistance.Count; ++index)
    {
      EventNode node = m_eventNodeByDistance[index];

      // If we return a value where the distance to the player is less than the node
      // then we are done searching.
      if (distance >= node.dist)
      {
        if (!node.GetTriggeredEventList(eventParent).Contains(eventName))
        {
          eventNodes.Add(node);
        }
      }
      else
      {
        return index;
      }
    }
    
    return m_eventNodeByDistance.Count;
  }
  
  ///////////////////////////////////////////////////////
  ///////////////////////////////////////////////////////
  
  /// <summary>
  /// Return the specific callbacks class held by level manager
  /// </summary>
  public T GetCallbacks<T>() where T : CommonLevelManagerCallbacks
  {
    // The cast throws InvalidCastException if the stored callbacks object is not of type T.
    return (T)m_callbacks;
  }
  
  public float GetDistOfEventNode(EventNode node)
  {
    return node.dist;
  }
}
