using UnityEngine;
using System.Collections.Generic;

namespace Tutorial
{
    /// <summary>
    /// interface class for external supported tutorial functions
    /// everything about tutorial related is globalized in this class
    /// including external callback functions which is how the scene
    /// blockers are implemented
    /// </summary>
    public interface ITutorialCallbacks
    {
        void Initialize(TutorialManager manager, TutorialManager.TutorialRestoreFunction tutorialRestoreFunction);
        void Start();
        bool StartTutorial();        

        /// <summary>
        /// All three are out parameters, so Import must assign each, even when nothing was saved.
        /// </summary>
        void ImportTutorials(out List<Rules.TutorialStepDesc> activeTutorials, out List<int> unlocks, out Dictionary<string, int> branchProgression);
        /// <summary>
        /// Takes the same three collections that Import returns.
        /// </summary>
        void ExportTutorials(List<Rules.TutorialStepDesc> activeTutorials, List<int> unlocks, Dictionary<string, int> branchProgression);

        void Log(string text);
        void Clear();

        void FireRulesEvent(string eventName, Rules.TutorialStepDesc tutorialStep);
    }

    /// <summary>
    /// gateway class for unlocks into external classes
    /// </summary>
    public interface IUnlockCallbacks
    {
        bool IsUnlocked(string unlockTypeName);
        void Unlock(string unlockTypeName);
    }

    public enum UnlockType
    {
        /// <summary>
        /// None is 0 and Count stays last; with 21 types between them Count is 22, so add new types
        /// before Count.
        /// </summary>
        None = 0,
        LandingScreenRaceButton,
        Creds,
        Tickets,
        Gold,
        Perfects,
        Retry,
        HUDTimeToBeat,
        Wax,
        Ullr,
        Rewind,
        Restart,
        Flow,
        FreeridePrime,
        NewGearNotification,
        Leaderboards,
        TutorialComplete,
        PerfectRace,
        BoostScreen,
        BackButton,
        InventoryScreenButton,
        StoreScreenButton,
        Count
    }
}
