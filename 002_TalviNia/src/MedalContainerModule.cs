/*
 * Maps medal type indices to elements: bronze, silver and gold go to MEDAL_0, MEDAL_1 and MEDAL_2,
 * and MC_PETE goes to ULLR. GetMedal returns that element, or null for any other index.
 * SetMedalCompleted switches on the matching element when it carries a UISprite and ignores
 * unknown indices.
 */
using UnityEngine;

public class MedalContainerModule : ModuleContext
{
    public MedalContainerModule()
    {
    }

    public GameObject GetMedal(int index)
    {
        GameObject go = null;
        switch (index)
        {
            case (int)MedalType.BRONZE:
                go = GetElement("MEDAL_0");
                break;
            case (int)MedalType.SILVER:
                go = GetElement("MEDAL_1");
                break;
            case (int)MedalType.GOLD:
                go = GetElement("MEDAL_2");
                break;
            case (int)MedalType.MC_PETE:
                go = GetElement("ULLR");
                break;
            default:
                go = null;
                break;
        }
        return go;
    }

    public void SetMedalCompleted(int index)
    {
        GameObject go = null;
        switch (index)
        {
            case (int)MedalType.BRONZE:
                go = GetElement("MEDAL_0");
                break;
            case (int)MedalType.SILVER:
                go = GetElement("MEDAL_1");
                break;
            case (int)MedalType.GOLD:
                go = GetElement("MEDAL_2");
                break;
            case (int)MedalType.MC_PETE:
                // TryGetElement checks for ULLR first, so a container without that element leaves
                // go null and nothing is activated.
                if (TryGetElement("ULLR") != null)
                {
                    go = GetElement("ULLR");
                }
                break;
            default:
                go = null;
                break;
        }

        if (go != null)
        {
            var sprite = go.GetComponent<UISprite>();
            if (sprite != null)
            {
                sprite.gameObject.SetActive(true);
            }
        }
    }
}
