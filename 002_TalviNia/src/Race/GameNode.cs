using UnityEngine;

/// <summary>
/// A node component placed in a track segment (spawn points and the like).
/// </summary>
public class GameNode : MonoBehaviour
{
}
