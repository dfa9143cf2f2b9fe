using UnityEngine;

/// <summary>
/// This Skybox class is used specifically for 2D to match the 2 quadrent parallax effect.
/// </summary>
public class Skybox : MonoBehaviour
{
  public Material m_skyboxMaterial = null;
  public Material m_atlasMaterial = null;
  public Camera m_skyboxCamera = null;
  
  private Camera m_gameplayCamera = null;

  public void Start()
  {
    // Initialize camera references
    if (Singleton<LevelManager>.Instance.GameplayCamera != null)
    {
      m_gameplayCamera = Singleton<LevelManager>.Instance.GameplayCamera.camera;
    }
  }
  
  public void Update()
  {
    // Copy the gamplay camera values/orientation
    if (m_gameplayCamera != null)
    {
      // Only rotation is copied, so the sky follows where the view points but not where the camera
      // moves.
      m_skyboxCamera.transform.eulerAngles = m_gameplayCamera.transform.eulerAngles;
    }
  }
  
  public void SetTexture(Texture texture)
  {
    if (m_skyboxMaterial != null)
    {
      m_skyboxMaterial.mainTexture = texture;
    }
  }
  
  public void SetAtlas(Texture texture)
  {
    // A null texture keeps the current atlas; the atlas material itself is not null checked.
    if (texture != null)
    {
      m_atlasMaterial.mainTexture = texture;
    }
  }
}
