// Stand-in for NGUI (UI plug-in): widgets that keep their colour, text, sprite, texture and font values.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public Color color = Color.white;
	public int depth;

	public float alpha
	{
		get { return color.a; }
		set { Color c = color; c.a = value; color = c; }
	}

	/// <summary>
	/// Does nothing in this stub. NGUI's flags the widget to be rebuilt.
	/// </summary>
	public void MarkAsChanged()
	{
	}

	public void ParentHasChanged()
	{
	}
}

public class UILabel : UIWidget
{
	public string text = "";
	public UIFont font;
	public int lineWidth;
	public int maxLineCount;
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName = "";
}

public class UISlicedSprite : UISprite
{
	public enum Type { Simple, Sliced, Tiled, Filled }

	private Type m_type = Type.Sliced;

	public virtual Type type
	{
		get { return m_type; }
		set { m_type = value; }
	}
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Material material;
}

public class UIAtlas : MonoBehaviour
{
}

public class UIFont : MonoBehaviour
{
	public Font dynamicFont;
	public UIFont replacement;
}
