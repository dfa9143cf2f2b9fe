/*
 * Shows the player's name, ticket count and timer, premium currency and loot, and regenerates
 * tickets over time. Start reads the tuning data, caches the player data, fills the bar and
 * subscribes to login success so the bar refills after a login; OnDestroy removes that
 * subscription. Update measures the time since the last ticket arrival, drives the timer and
 * grants tickets once a full interval has passed.
 */
using System.Collections.Generic;
using Rules;
using TalviNia;
using Utilities;
using System;
using UnityEngine;

public class PlayerBarModule : ModuleContext
{
    string name = string.Empty;
    int rating;
    int maxTickets;

    /// <summary>
    /// Placeholder interval in seconds and tickets per interval; Start replaces both from the first
    /// GameTuningData entry.
    /// </summary>
    int ticketRegenerationTick = 86400;
    int ticketRegenerationCount = 10;

    PlayerData playerData;

    public PlayerBarModule()
    {
    }

    public void Start()
    {
        List<GameTuningData> tuningData = Rules.RulesManager.Instance().GetAllOfType<GameTuningData>();
        ticketRegenerationCount = tuningData[0].gameplayData.ticketRegenerationCount;
        // Looks up "ticketRegenTime"/"Time" in the A/B test data, falls back to the tuning value
        // and converts the result to whole seconds.
        ticketRegenerationTick = System.Convert.ToInt32(Singleton<SwrveABTest>.Instance.TryGetData("ticketRegenTime", "Time", tuningData[0].gameplayData.ticketRegenerationTick));

        playerData = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
        maxTickets = playerData.maxTicketCount;

        AutoPopulate();
        Singleton<OnlineManager>.Instance.loginSucceededEvent += OnLoginToFacebook;
    }

    public void AutoPopulate()
    {
        // Uses the stored UGC_UserName if present, otherwise the localised "guest_id" string.
        string nameToUse = (PlayerPrefs.HasKey("UGC_UserName")) ? PlayerPrefs.GetString("UGC_UserName") : LocManager.Instance.GetLocString("guest_id");

        SetName(nameToUse);
        SetRating(((FRSOnlineUser)Singleton<OnlineManager>.Instance.User).Rating);
        RefreshPlayerStats();
    }

    public void RefreshPlayerStats()
    {
        PlayerData data = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
        // maxTickets is refreshed before SetTicketCount because the label shows count/max.
        maxTickets = data.maxTicketCount;

        SetTicketCount(data.ticketCount);
        SetPremiumCount(data.premiumCurrency);
        SetLootCount(data.loot);
    }

    public void Update()
    {
        TimeSpan dif = System.DateTime.Now.Subtract(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastTicketArrival);
        SetTicketTimer(ticketRegenerationTick - dif.TotalSeconds);

        // Grants ticketRegenerationCount tickets for each whole interval elapsed, then moves the
        // arrival time back by the leftover so partial progress is kept. Example: with a 600s
        // interval, 10 tickets per interval and 1500s elapsed, 1500/600 gives 2 intervals, so 20
        // tickets are requested. lastTicketArrival becomes now minus 300s, and the timer resumes
        // with 300s left.
        if (dif.TotalSeconds > ticketRegenerationTick)
        {
            KeyValueData keyValueData = new KeyValueData("loot", "type");
            GameLogicFunctions.AppendTicketsToKeyValueData(ref keyValueData, ticketRegenerationCount * (int)(dif.TotalSeconds / ticketRegenerationTick));
            GameLogicFunctions.GiveCurrency(keyValueData);

            SetTicketCount(Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.ticketCount);

            Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.lastTicketArrival = DateTime.Now.Subtract(new TimeSpan(0, 0, (int)(dif.TotalSeconds % ticketRegenerationTick)));
        }
    }

    public void SetName(string name)
    {
        this.name = name;
        UpdateNamePlate();
    }

    public void SetRating(int rating)
    {
        this.rating = rating;
        UpdateNamePlate();
    }

    /// <summary>
    /// Only the name is written; the rating stored by SetRating is not shown here.
    /// </summary>
    private void UpdateNamePlate()
    {
        UILabel label = this.GetElement<UILabel>("USER_NAME");
        label.text = name;
    }

    public void SetTicketCount(int ticketCount)
    {
        UILabel label = this.GetElement<UILabel>("TICKET_COUNT");
        if (label != null)
        {
            label.text = ticketCount + "/" + maxTickets;
            // Also switches on the label's parent, so the ticket counter's container becomes
            // visible once a count is set.
            label.transform.parent.gameObject.SetActive(true);
        }
    }

    public void SetPremiumCount(int premiumCount)
    {
        this.GetElement<UILabel>("PREMIUM_COUNT").text = premiumCount.ToString();
    }

    public void SetLootCount(int lootCount)
    {
        this.GetElement<UILabel>("LOOT_COUNT").text = lootCount.ToString();
    }

    /// <summary>
    /// These two-argument overloads animate the counter from the previous value to the new one
    /// through UICounterDisplay, whereas the single-argument versions write the text at once.
    /// </summary>
    public void SetPremiumCount(int previousPremiumCount, int premiumCount)
    {
        UICounterDisplay display = GetUICounterDisplay("PREMIUM_COUNT");
        display.Display(previousPremiumCount, premiumCount);
    }

    public void SetLootCount(int previousLootCount, int lootCount)
    {
        UICounterDisplay display = GetUICounterDisplay("LOOT_COUNT");
        display.Display(previousLootCount, lootCount);
    }

    /// <summary>
    /// Shows only minutes and zero-padded seconds, so 599s displays as "9:59". Hours are dropped.
    /// </summary>
    public void SetTicketTimer(double totalSeconds)
    {
        PlayerData data = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData;
        // At or above the cap, the timer shows the localised "max_id" text instead of a countdown.
        if (data.ticketCount >= maxTickets)
        {
            SetAndLocaliseLabel("TICKET_TIMER", "max_id");
        }
        else
        {
            UILabel label = this.GetElement<UILabel>("TICKET_TIMER");
            int seconds;
            int minutes;
            int hours;
            int millis;

            Utilities.TimeHelper.GetTimeFormat(totalSeconds, out hours, out minutes, out seconds, out millis);

            string timeString = string.Empty;

            // Minutes are never padded.
            timeString += minutes > 0 ? minutes + ":" : "0:";
            // The seconds part is always two digits: 5 becomes "05" and 0 becomes "00", so 1
            // minute 5 seconds shows "1:05".
            if (seconds > 0)
            {
                if (seconds > 9)
                {
                    timeString += seconds;
                }
                else
                {
                    timeString = timeString + "0" + seconds;
                }
            }
            else
            {
                timeString += "00";
            }

            label.text = timeString;
        }
    }

    private void OnDestroy()
    {
        Singleton<OnlineManager>.Instance.loginSucceededEvent -= OnLoginToFacebook;
    }

    private void OnLoginToFacebook(object response, int error)
    {
        AutoPopulate();
    }
}
