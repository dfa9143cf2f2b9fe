// Stand-in for UnityEngine (engine): AssetBundle whose bytes are one scene file's text, first line "# scene <name>".
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		string m_SceneName;

		public static AssetBundleCreateRequest CreateFromMemory(byte[] binary)
		{
			var request = new AssetBundleCreateRequest { m_Done = true };
			string text = binary == null ? "" : Encoding.UTF8.GetString(binary);
			Match header = Regex.Match(text, @"^#\s*scene\s+(\S+)");
			if (header.Success)
			{
				request.assetBundle = new AssetBundle { m_SceneName = header.Groups[1].Value };
				// Application.LoadLevel*(name) builds scenes found here while the bundle is loaded.
				Engine.Scenes[request.assetBundle.m_SceneName] = text;
			}
			return request;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			Engine.Scenes.Remove(m_SceneName);
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}
}
