/*
 * Builds the four boost buttons (wax, flow, rewind, restart) from unlock flags and saved boost
 * counts, and decides whether a last-chance boost popup is due. Setup reads the data, chooses a
 * context, lays out each button and stores the context. TryDisplay then executes the
 * "boostLastChance" popup when that context is not None, running Setup first if it has not run. A
 * static countdown shared by every instance spaces out the reminders.
 */
using Rules;
using UnityEngine;

public class LastCallBoostsModule : ModuleContext
{
    public enum ButtonState
    {
        Default,
        Highlight,
        Locked
    }

    public enum LastCallBoostContext
    {
        None,
        NeedWax,
        NeedRestarts,
        NeedRewind,
        NeedFlow
    }

    /// <summary>
    /// When set, Start runs Setup; otherwise a caller must run Setup or TryDisplay.
    /// </summary>
    public bool m_autoSetup = false;
    /// <summary>
    /// Because this is static, the spacing between reminders carries across instances. Starting at
    /// 1 means the first eligible Setup reminds at once.
    /// </summary>
    private static int s_reminderCountdown = 1;
    private LastCallBoostContext m_lastContext;
    private bool m_setup = false;


    public void Start()
    {
        if (m_autoSetup)
        {
            Setup();
        }
    }

    public void Setup()
    {
        Initialize();

        bool waxUnlocked, rewindUnlocked, restartsUnlocked, flowUnlocked, extraUnlocked1, extraUnlocked2;
        GameLogicFunctions.GetBoostUnlocks(out waxUnlocked, out rewindUnlocked, out restartsUnlocked, out flowUnlocked, out extraUnlocked1, out extraUnlocked2);

        // Quantities come from the saved boosts dictionary under the keys "w", "rs", "rw" and "f".
        int waxQuantity = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["w"].Num;
        int restartsQuantity = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rs"].Num;
        int rewindQuantity = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["rw"].Num;
        int flowQuantity = Singleton<GameManager>.Instance.SavedData.PersistentPlayerData.boosts["f"].Num;

        LastCallBoostContext context = LastCallBoostContext.None;
        // Each Setup with wax unlocked but none owned spends one step of the countdown. With
        // lastCallFrequency 3, the first such Setup reaches 0, reminds and resets to 3. The next
        // two drop it to 2 and then 1 with no reminder, and the third reaches 0 and reminds again.
        if (waxUnlocked && waxQuantity == 0)
        {
            s_reminderCountdown--;
            if (s_reminderCountdown <= 0)
            {
                s_reminderCountdown = Singleton<GameplayTuningManager>.Instance.MainGameplayTuningData.gameplayData.lastCallFrequency;
                context = LastCallBoostContext.NeedWax;
            }
        }

        // Setup only ever picks None or NeedWax, so at most the wax button is highlighted; NEW
        // indicators are always passed as off here.
        SetupWaxButton(DetermineState(waxUnlocked, context == LastCallBoostContext.NeedWax), waxQuantity, false);
        SetupFlowButton(DetermineState(flowUnlocked, context == LastCallBoostContext.NeedFlow), flowQuantity, false);
        SetupRewindButton(DetermineState(rewindUnlocked, context == LastCallBoostContext.NeedRewind), rewindQuantity, false);
        SetupRestartButton(DetermineState(restartsUnlocked, context == LastCallBoostContext.NeedRestarts), restartsQuantity, false);

        m_lastContext = context;
        m_setup = true;
    }

    /// <summary>
    /// Reuses the context from the last Setup without spending the countdown again. Returns true
    /// only when the popup was executed.
    /// </summary>
    public bool TryDisplay()
    {
        bool displayed = false;
        if (!m_setup)
        {
            Setup();
        }

        if (m_lastContext != LastCallBoostContext.None)
        {
            Popup lastCallPopup = RulesManager.instance.GetByName<Popup>("boostLastChance", true);
            lastCallPopup.Execute();
            displayed = true;
        }

        return displayed;
    }

    /// <summary>
    /// Locked takes priority over highlight: (false, true) gives Locked, (true, true) gives
    /// Highlight and (true, false) gives Default.
    /// </summary>
    public ButtonState DetermineState(bool unlocked, bool highlight)
    {
        ButtonState state = ButtonState.Locked;
        if (unlocked)
        {
            state = ButtonState.Default;
            if (highlight)
            {
                state = ButtonState.Highlight;
            }
        }

        return state;
    }

    /// <summary>
    /// All four button setups follow the same steps: write the quantity, toggle NEW_INDICATOR, show
    /// the state visuals, then enable the BUTTON's scene-change and shop-link components only when
    /// not Locked. LinkedShopItemButton checks its own enabled flag on click, so a locked button
    /// leaves the session's shop setup unchanged.
    /// </summary>
    public void SetupWaxButton(ButtonState state, int quantity, bool isNew)
    {
        ModuleContext module = GetModuleContext("WAX");
        module.GetElement<UILabel>("QUANTITY").text = quantity.ToString();
        module.SetElementActive("NEW_INDICATOR", isNew);
        SetState(module, state);
        module.GetElement("BUTTON").GetComponent<ButtonSceneChange>().enabled = (state != ButtonState.Locked);
        module.GetElement("BUTTON").GetComponent<LinkedShopItemButton>().enabled = (state != ButtonState.Locked);
    }

    public void SetupFlowButton(ButtonState state, int quantity, bool isNew)
    {
        ModuleContext module = GetModuleContext("FLOW");
        module.GetElement<UILabel>("QUANTITY").text = quantity.ToString();
        module.SetElementActive("NEW_INDICATOR", isNew);
        SetState(module, state);
        module.GetElement("BUTTON").GetComponent<ButtonSceneChange>().enabled = (state != ButtonState.Locked);
        module.GetElement("BUTTON").GetComponent<LinkedShopItemButton>().enabled = (state != ButtonState.Locked);
    }

    public void SetupRestartButton(ButtonState state, int quantity, bool isNew)
    {
        ModuleContext module = GetModuleContext("RESTART");
        module.GetElement<UILabel>("QUANTITY").text = quantity.ToString();
        module.SetElementActive("NEW_INDICATOR", isNew);
        SetState(module, state);
        module.GetElement("BUTTON").GetComponent<ButtonSceneChange>().enabled = (state != ButtonState.Locked);
        module.GetElement("BUTTON").GetComponent<LinkedShopItemButton>().enabled = (state != ButtonState.Locked);
    }

    public void SetupRewindButton(ButtonState state, int quantity, bool isNew)
    {
        ModuleContext module = GetModuleContext("REWIND");
        module.GetElement<UILabel>("QUANTITY").text = quantity.ToString();
        module.SetElementActive("NEW_INDICATOR", isNew);
        SetState(module, state);
        module.GetElement("BUTTON").GetComponent<ButtonSceneChange>().enabled = (state != ButtonState.Locked);
        module.GetElement("BUTTON").GetComponent<LinkedShopItemButton>().enabled = (state != ButtonState.Locked);
    }

    /// <summary>
    /// Exactly one of the three state elements is shown, and DESCRIPTION appears only with
    /// Highlight.
    /// </summary>
    private void SetState(ModuleContext module, ButtonState state)
    {
        switch (state)
        {
            case ButtonState.Default:
                module.SetElementActive("DEFAULT_STATE", true);
                module.SetElementActive("HIGHLIGHT_STATE", false);
                module.SetElementActive("LOCKED_STATE", false);
                module.SetElementActive("DESCRIPTION", false);
                break;
            case ButtonState.Highlight:
                module.SetElementActive("DEFAULT_STATE", false);
                module.SetElementActive("HIGHLIGHT_STATE", true);
                module.SetElementActive("LOCKED_STATE", false);
                module.SetElementActive("DESCRIPTION", true);
                break;
            case ButtonState.Locked:
                module.SetElementActive("DEFAULT_STATE", false);
                module.SetElementActive("HIGHLIGHT_STATE", false);
                module.SetElementActive("LOCKED_STATE", true);
                module.SetElementActive("DESCRIPTION", false);
                break;
        }
    }
}
