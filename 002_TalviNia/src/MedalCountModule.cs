/*
 * Writes completed bronze, silver and gold medal counts into three counter labels. AutoPopulate
 * fetches the counts from GameLogicFunctions and runs from Start when m_autoPopulate is set; the
 * setters can also be called directly.
 */
using UnityEngine;
public class MedalCountModule : ModuleContext
{
    public bool m_autoPopulate = false;

    public MedalCountModule()
    {
    }


    public void Start()
    {
        if (m_autoPopulate)
        {
            AutoPopulate();
        }
    }

    public void AutoPopulate()
    {
        int bronze = 0;
        int silver = 0;
        int gold = 0;
        GameLogicFunctions.GetCompletedMedalCounts(out bronze, out silver, out gold);

        SetBronzeCount(bronze);
        SetSilverCount(silver);
        SetGoldCount(gold);

    }

    public void SetBronzeCount(int count)
    {
        this.GetElement<UILabel>("BRONZE_COUNTER").text = count.ToString();
    }

    public void SetSilverCount(int count)
    {
        this.GetElement<UILabel>("SILVER_COUNTER").text = count.ToString();
    }

    public void SetGoldCount(int count)
    {
        this.GetElement<UILabel>("GOLD_COUNTER").text = count.ToString();
    }
}
