using System;

namespace Swrve
{
    /// <summary>
    /// Defines what app store it was downloaded from.
    /// Some targetting is target at specific app stores.
    /// </summary>
    public enum SwrveAppStore
    {
        AppleAppStore,
        GooglePlay,
        AmazonAppStore,
        /// <summary>
        /// Being last, it has value 3; values 0 to 2 are the named stores.
        /// </summary>
        SelectYourAppStore /*Unknown*/
    }

    /// <summary>
    /// Signature of a user game callback function when a user taps
    /// some message action (button etc).
    /// </summary>
    /// <param name="format">The format for the Swrve message that was show.</param>
    /// <param name="type">Type of action taken.</param>
    /// <param name="action">The string identifying a campaign event or deeplink</param>
    /// <param name="gameId">The campaign ID for the Swrve campaign with the buttons.</param>
    /// <returns>Should always return true.</returns>
    public interface ISwrveButtonListener
    {
        bool OnAction(SwrveMessageFormat format, SwrveActionType type, string action, int gameId);
    }

    /// <summary>
    /// Signature of functions that will be called when a message is being shown.
    /// </summary>
    public interface ISwrveMessageListener
    {
        /// <summary>
        /// Three display stages of a message; each receives the format being shown.
        /// </summary>
        void OnShow(SwrveMessageFormat format);
        void OnShowing(SwrveMessageFormat format);
        void OnDismiss(SwrveMessageFormat format);
    }

    /// <summary>
    /// Animations used while a button is shown.
    /// </summary>
    /// <param name="format">The format for the message being animated</param>
    /// <param name="button">The button being animated</param>
    public interface ISwrveMessageAnimator
    {
        void InitMessage(SwrveMessageFormat format);
        void AnimateMessage(SwrveMessageFormat format);
        void AnimateButton(SwrveButton button);
        void AnimateButtonPressed(SwrveButton button);
        /// <summary>
        /// The only member here that reports back: true means the message is dismissed.
        /// </summary>
        bool IsMessageDismissed(SwrveMessageFormat format);
    }

    /// <summary>
    /// Orientations supported, Portrait, Landscape and Both
    /// </summary>
    public enum SwrveOrientation
    {
        /// <summary>
        /// Both allows a message in either orientation rather than naming a third orientation.
        /// </summary>
        Portrait,
        Landscape,
        Both
    }

    /// <summary>
    /// The identifier for a button.
    /// Some buttons are fixed in that if the user
    /// clicks a link then there is a clear set action
    /// like installing the game. The other type is Custom.
    /// Either takes something from the campaign setup which allows
    /// one to take custom button actions.
    /// </summary>
    public enum SwrveActionType
    {
        Install,
        Dismiss,
        /// <summary>
        /// Only Custom takes its behaviour from the campaign action string; Install and Dismiss
        /// have fixed meanings.
        /// </summary>
        Custom
    }

    /// <summary>
    /// Signature of a user trigger message callback
    /// </summary>
    public interface ISwrveTriggeredMessageListener
    {
        void OnMessageTriggered(SwrveMessage message);
        /// <summary>
        /// Lets the game close the message currently on screen, separate from the trigger callback
        /// above.
        /// </summary>
        void DismissCurrentMessage();
    }

}
