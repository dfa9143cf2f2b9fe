/*
 * Drives one NGUI popup window: its buttons, its description text (paged, and optionally typed
 * out), an auto-close lifetime, and a scale transition in and out. Callers open it with SetActive,
 * then fill it with SetDescription. SetDescription wraps the text with FormatText, cuts it into a
 * page queue with CreatePages and shows the first page. Update runs every frame on unscaled real
 * time: it applies queued button toggles, counts the lifetime, steps the transition and types
 * text. Closing goes through ClosePopup, which first turns any remaining pages; then ClosePopupNow
 * starts the closing transition, and DisablePopup finally hides the window and restores a popup it
 * hid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace TalviNia
{
    [AddComponentMenu("Zalbenia/NGUI Helper/Popup")]
    [RequireComponent(typeof(RulesHandle))]
    public class Popup : MonoBehaviour
    {
        // User defined values.
        public float lifetime = -1;
        /// <summary>
        /// When false, a final ClosePopup does not start the close transition; it only hides this
        /// window if one of the related popups is still flagged active.
        /// </summary>
        public bool CloseOnButtonClick = true;
        /// <summary>
        /// Played when another popup's RestoreRelatedPopups reactivates this one; an empty name
        /// plays nothing.
        /// </summary>
        public string sfxName = string.Empty;
        public UILabel Title;
        public UILabel Description;
        public UILabel ExtraInfo;
        /// <summary>
        /// Page, PageCount and PageDivider form a page counter, shown only when the description
        /// splits into more than one page.
        /// </summary>
        public UILabel Page;
        public UISprite PageDivider;
        public UILabel PageCount;
        /// <summary>
        /// Visible only while more pages remain queued after the one on screen.
        /// </summary>
        public GameObject PageAdvanceNotification;
        public UISprite Background;
        public UISprite Icon;

        public GameObject LoginSuccessPannel;
        public GameObject UnloginPannel;
		
        public UIButton Ok;
        /// <summary>
        /// Pending toggles set by EnableButton and applied in Update. EnableButton always sets a
        /// button's Active and Inactive pair to opposite values, and each flag clears itself once
        /// the button reaches that state.
        /// </summary>
        private bool SetOkActive = false;
        private bool SetOkInactive = false;

        public UIButton Close;
        private bool SetCloseActive = false;
        private bool SetCloseInactive = false;
		
        public UIButton Cancel;
        private bool SetCancelActive = false;
        private bool SetCancelInactive = false;
		
        /// <summary>
        /// Played on activation of an already visible window and on every page turn; each entry
        /// must be non-null, since the loops call Play on every element.
        /// </summary>
        public ParticleSystem[] pageTurnVFX;
        public Animation[] pageTurnAnim;
        /// <summary>
        /// Objects whose first Popup is flagged active are deactivated when this popup opens; on
        /// close, the first one still flagged is reactivated.
        /// </summary>
        public List<GameObject> hidePopupsOnActivateList = new List<GameObject>();
        [HideInInspector]
        public float overrideLifetime = -1;
        /// <summary>
        /// Lifetime in seconds for the current showing, chosen in SetActive: overrideLifetime when
        /// positive, else lifetime. Zero or negative disables auto-close.
        /// </summary>
        private float currentLifetime = -1;

        public enum PopupButtonTypes
        {
            OK,
            CLOSE,
            CANCEL,
        }

        public delegate void PopupOkButtonPressedHandler(Popup popup);
        public delegate void PopupCloseButtonPressedHandler(Popup popup);
        public delegate void PopupDescriptionPressedHandler(Popup popup);

        /// <summary>
        /// Static and pre-seeded with empty delegates, so invoking them needs no null check; each
        /// subscriber hears every Popup and receives the sender.
        /// </summary>
        public static PopupOkButtonPressedHandler PopupOkButtonPressed = delegate{};
        public static PopupCloseButtonPressedHandler PopupCloseButtonPressed = delegate{};
        public static PopupDescriptionPressedHandler PopupDescriptionPressed = delegate{};

        //Transition in and out, out only
        public Vector3 transitionStart = new Vector3(1, 1, 1);
        /// <summary>
        /// Used only when no AnimationCurveData is found: scale is lerped from transitionStart to
        /// transitionEnd while opening, and back while closing. Both default to one, which leaves
        /// the scale unchanged.
        /// </summary>
        public Vector3 transitionEnd = new Vector3(1, 1, 1);
        /// <summary>
        /// Transition length in seconds when no curve data exists; zero or less means opening and
        /// closing happen without a transition.
        /// </summary>
        public float transitionTime = -1;
        /// <summary>
        /// time counts lifetime seconds since activation or the last page turn; transitionDeltaTime
        /// counts seconds into the current transition; lastTime is the realtime stamp of the
        /// previous frame.
        /// </summary>
        private float time = 0;
        private float lastTime = 0;
        private float transitionDeltaTime = 0;
        private AnimationCurveData animationCurveData = null;

        // Typing.
        [Serializable]
        public class TypeText
        {
            /// <summary>
            /// Seconds per typed character, measured on scaled Time.deltaTime. It must be positive,
            /// since Update keeps subtracting it until the accumulator drops below it.
            /// </summary>
            public float refreshRate = 0.05f;

            // Private vars.
            private int index;
            /// <summary>
            /// Accumulates unspent frame time between calls; Begin does not reset it, so a leftover
            /// fraction carries into the next page.
            /// </summary>
            private float time;
            private bool isActive;
            private string finalText;
            private string typedText;

            public bool IsActive()
            {
                return isActive;
            }

            /// <summary>
            /// Starts typing from empty; the caller shows the returned empty string, then feeds
            /// Update results into the label.
            /// </summary>
            public string Begin(string text)
            {
                index = 0;
                finalText = text;
                typedText = string.Empty;
                isActive = true;
                return typedText;
            }

            /// <summary>
            /// Skips the animation by returning the full text at once, as Update does when the
            /// player touches, presses Space or clicks.
            /// </summary>
            public string End()
            {
                isActive = false;
                typedText = finalText;
                return typedText;
            }

            /// <summary>
            /// Appends one character per whole refreshRate elapsed, so a slow frame can add
            /// several. Example: refreshRate 0.05 and a 0.12 s frame append two characters and keep
            /// 0.02 for the next call. isActive turns false on the first step after the last
            /// character.
            /// </summary>
            public string Update()
            {
                time += Time.deltaTime;
                while (time > refreshRate)
                {
                    time -= refreshRate;
                    if (index < finalText.Length)
                    {
                        typedText += finalText[index];
                        index++;
                    }
                    else
                    {
                        isActive = false;
                    }
                }
                return typedText;
            }
        }
        /// <summary>
        /// ScrollObjects are templates copied into ScrollView in Start; the templates themselves
        /// are then deactivated.
        /// </summary>
        public ScrollViewModule ScrollView;
        public List<GameObject> ScrollObjects = new List<GameObject>();

        public TypeText typeText = new TypeText();
        /// <summary>
        /// Set per text by SetDescription and read by every later PageBegin, so all pages of one
        /// description share the same mode.
        /// </summary>
        private bool useTypeText = false;

        // Private vars.
        private bool transition = false;
        /// <summary>
        /// Set when a closing transition starts. It reverses the transition direction, stops the
        /// lifetime from closing a second time, and makes the finished transition call
        /// DisablePopup.
        /// </summary>
        private bool isClosing = false;

        /// <summary>
        /// Number of pages taken from the queue so far. It is 0 after CreatePages and each
        /// PageBegin raises it, so the label shows 1 for the first page.
        /// </summary>
        private int pageIndex = 0;

        [HideInInspector]
        public PopupManager.PopupInfo popupInfo;

        private RulesHandle rulesHandle;
        public RulesHandle RulesHandle { get { return rulesHandle; } }

        /// <summary>
        /// Logical open state, separate from GameObject activity. A popup hidden by another popup
        /// keeps it true, which is how HideRelatedPopups and RestoreRelatedPopups find it.
        /// </summary>
        private bool isActive = false;
        /// <summary>
        /// When assigned, activation, scale and position changes act on this object instead of the
        /// popup's own GameObject.
        /// </summary>
        public GameObject ParentPopup;
        [HideInInspector]
        public string locTitleId;

        /// <summary>
        /// Queue of pages not yet shown; GetNextPage removes them from the front.
        /// </summary>
        private List<string> formattedPageList = null;

        public bool IsActive()
        {
            return isActive;
        }

        /// <summary>
        /// The curve data's totalTime takes precedence over transitionTime whenever the curves
        /// exist.
        /// </summary>
        public float GetTransitionTime()
        {
            float clipTime = transitionTime;

            if (animationCurveData != null)
            {
                clipTime = animationCurveData.totalTime;
            }

            return clipTime;
        }

        private bool IsParentActive()
        {
            if (ParentPopup != null)
            {
                return ParentPopup.activeSelf;
            }
            else
            {
                return gameObject.activeSelf;
            }
        }

        private void SetParentActive(bool enable)
        {
            if (ParentPopup != null)
            {
                ParentPopup.SetActive(enable);
            }
            else
            {
                gameObject.SetActive(enable);
            }
        }

        /// <summary>
        /// Resets the lifetime and frame clocks. When a transition length exists, it also starts
        /// the opening transition at t = 0, so the window appears at its start scale. On enable it
        /// hides related popups, plays effects, restores the background and picks the lifetime,
        /// then activates the window last. With false it leaves the window's activity unchanged and
        /// only clears isActive, which stops Update's per-frame work.
        /// </summary>
        public void SetActive(bool enable)
        {
            isActive = enable;
            time = 0;
            // Resetting lastTime keeps the first delta after activation from including the time
            // the window spent hidden, when Update did not run.
            lastTime = Time.realtimeSinceStartup;

            float clipTime = GetTransitionTime();

            if (clipTime > 0)
            {
                transition = true;
                transitionDeltaTime = 0;
                UpdateTransition(0);
            }

            if (enable)
            {
                HideRelatedPopups();

                // Checked before SetParentActive below, so effects play here only when re-enabling
                // a window that is already visible.
                if (IsParentActive())
                {
                    PlayEffects();
                }

                if (Background != null)
                {
                    Background.gameObject.SetActive(true);
                }

                if (overrideLifetime > 0)
                {
                    currentLifetime = overrideLifetime;
                }
                else
                {
                    currentLifetime = lifetime;
                }

                SetParentActive(enable);
            }
        }

        /// <summary>
        /// Returns true if any listed related popup is still flagged active; null entries and
        /// objects without a Popup are skipped.
        /// </summary>
        private bool AreAnyOverlaysHidden()
        {
            bool overlayHidden = false;

            foreach (GameObject go in hidePopupsOnActivateList)
            {
                if (go != null)
                {
                    // GetComponents(...).FirstOrDefault() yields the first Popup on the object, or
                    // null when there is none.
                    Popup popup = go.GetComponents<Popup>().FirstOrDefault();

                    if (popup != null && popup.IsActive())
                    {
                        overlayHidden = true;
                        break;
                    }
                }
            }

            return overlayHidden;
        }

        /// <summary>
        /// Reactivates only the first listed popup that still reports active and plays its sound;
        /// the break leaves later entries hidden.
        /// </summary>
        private void RestoreRelatedPopups()
        {
            foreach (GameObject go in hidePopupsOnActivateList)
            {
                if (go != null)
                {
                    Popup popup = go.GetComponents<Popup>().FirstOrDefault();

                    if (popup != null && popup.IsActive())
                    {
                        go.SetActive(true);

                        if (!string.IsNullOrEmpty(popup.sfxName))
                            AudioController.Play(popup.sfxName);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Deactivates every listed popup flagged active, leaving its isActive true so
        /// RestoreRelatedPopups can bring it back.
        /// </summary>
        private void HideRelatedPopups()
        {
            foreach (GameObject go in hidePopupsOnActivateList)
            {
                if (go != null)
                {
                    Popup popup = go.GetComponents<Popup>().FirstOrDefault();

                    if (popup != null && popup.IsActive())
                    {
                        go.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Shows each assigned button and the description and subscribes their click handlers. It
        /// then caches AnimationCurveData, searched on this object and its children; finding it
        /// switches transitions to curve mode. Finally it builds the scroll list.
        /// </summary>
        public void Start()
        {
            if (this.Ok != null)
            {
                Ok.gameObject.SetActive(true);
                UIEventListener.Get(Ok.gameObject).onClick += OkButtonClick;
            }

            if (this.Close != null)
            {
                Close.gameObject.SetActive(true);
                UIEventListener.Get(Close.gameObject).onClick += CloseButtonClick;
            }

            if (this.Cancel != null)
            {
                Cancel.gameObject.SetActive(true);
                UIEventListener.Get(Cancel.gameObject).onClick += CancelButtonClick;
            }

            if (this.Description != null)
            {
                Description.gameObject.SetActive(true);
                UIEventListener.Get(Description.gameObject).onClick += DescriptionClick;
            }

            // Check for anim curve data.
            animationCurveData = this.GetComponentInChildren<AnimationCurveData>() as AnimationCurveData;

            // Each copy is anchored to the widget of the copy added just before it, chaining the
            // items; the first copy keeps its own anchor target.
            if (this.ScrollView != null)
            {
                GameObject previousGameObject = null;

                foreach (GameObject go in this.ScrollObjects)
                {
                    // Scroll view add item does a copy.
                    GameObject scrollItem = this.ScrollView.AddItem(go);
                    go.SetActive(false);

                    // Set anchor to the previous scroll view item.
                    if (previousGameObject != null)
                    {
                        UIAnchor anchor = scrollItem.GetComponent<UIAnchor>();

                        if (anchor != null)
                        {
                            anchor.widgetContainer = previousGameObject.GetComponent<UIWidget>();
                        }
                    }

                    previousGameObject = scrollItem;
                }

                // Toggling the scroll view off and on makes Unity call OnDisable and OnEnable on
                // its components after the items were added.
                this.ScrollView.gameObject.SetActive(false);
                this.ScrollView.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Runs before Start, so rulesHandle exists for any rule event. RequireComponent normally
        /// adds the component already, and AddComponent covers objects where it is missing.
        /// </summary>
        public void Awake()
        {
            rulesHandle = gameObject.GetComponent<RulesHandle>();
            if (rulesHandle == null)
            {
                rulesHandle = gameObject.AddComponent<RulesHandle>();
            }
        }

        /// <summary>
        /// Does not touch the button directly; it only queues the state for Update, which applies
        /// it while the popup is active. Requests for a button that is not assigned are ignored.
        /// </summary>
        public void EnableButton(PopupButtonTypes buttonType, bool enable)
        {
            switch (buttonType)
            {
                case PopupButtonTypes.OK:
                    if (Ok != null)
                    {
                        SetOkActive = enable;
                        SetOkInactive = !enable;
                    }
                    break;
                case PopupButtonTypes.CLOSE:
                    if (Close != null)
                    {
                        SetCloseActive = enable;
                        SetCloseInactive = !enable;
                    }
                    break;
                case PopupButtonTypes.CANCEL:
                    if (Cancel != null)
                    {
                        SetCancelActive = enable;
                        SetCancelInactive = !enable;
                    }
                    break;
            }
        }

        /// <summary>
        /// Raises the shared OK event before ClosePopup, so listeners run even when the click only
        /// turns to the next page.
        /// </summary>
        public void OkButtonClick(GameObject go)
        {
            Debug.Log("Popup OK Button Click");
            PopupOkButtonPressed(this);
            ClosePopup();
        }

        public void CloseButtonClick(GameObject go)
        {
            Debug.Log("Popup CLOSE Button Click");
            PopupCloseButtonPressed(this);
            ClosePopup();
        }

        /// <summary>
        /// Cancel raises no event of its own; listeners only see the popup_close rule event fired
        /// inside ClosePopup.
        /// </summary>
        public void CancelButtonClick(GameObject go)
        {
            Debug.Log("Popup CANCEL Button Click");
            ClosePopup();
        }

        /// <summary>
        /// Ignores clicks while any assigned button is visible, so tapping the text advances or
        /// closes only popups with no button shown.
        /// </summary>
        public void DescriptionClick(GameObject go)
        {
            if ((null != Ok) && Ok.gameObject.activeSelf)
            {
                return;
            }
            if ((null != Cancel) && Cancel.gameObject.activeSelf)
            {
                return;
            }
            if ((null != Close) && Close.gameObject.activeSelf)
            {
                return;
            }

            PopupDescriptionPressed(this);
            ClosePopup();
        }
		
        /// <summary>
        /// Runs escape substitution. If width is positive, it then word-wraps each line: words are
        /// appended until the line length reaches width, and the break comes after that word, so
        /// lines can exceed width. Example with width 10 and "alpha beta gamma": "alpha " is 6
        /// long, adding "beta" makes 10, which is not below 10, so a newline follows, giving "alpha
        /// beta\ngamma \n". Every input line ends with a newline; a width of zero or less returns
        /// the substituted text unchanged.
        /// </summary>
        public static string FormatText(string text, int width)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();

            string tempString = ConvertEscapeChars.Substitute(text);

            if (width > 0)
            {
                string[] lineList = tempString.Split('\n');

                foreach (string line in lineList)
                {
                    string[] wordList = line.Split(' ');

                    System.Text.StringBuilder sb2 = new System.Text.StringBuilder();

                    for (int i = 0; i < wordList.Length; i++)
                    {
                        sb2.Append(wordList[i]);

                        if (sb2.Length < width)
                        {
                            sb2.Append(' ');
                        }
                        else
                        {
                            sb2.Append('\n');
                            sb.Append(sb2);
                            sb2.Remove(0, sb2.Length);
                        }
                    }

                    sb.Append(sb2);
                    sb.Append('\n');
                }
            }
            else
            {
                sb.Append(tempString);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Does nothing when no Description label is assigned. Otherwise it replaces any pages
        /// still queued from an earlier text and shows the first page at once.
        /// </summary>
        public void SetDescription(string text, int width, int pageLength, bool useTypeText)
        {
            if (Description != null)
            {
                this.useTypeText = useTypeText;

                string tempText = FormatText(text, width);

                CreatePages(tempText, pageLength);
                PageBegin();
            }
        }

        private void SetPageAdvanceNotification(bool enable)
        {
            if (PageAdvanceNotification != null)
            {
                PageAdvanceNotification.SetActive(enable);
            }
        }

        /// <summary>
        /// Shows the counter labels with the total page count read from formattedPageList, and
        /// turns on the more-pages hint.
        /// </summary>
        private void ShowPageLabel(int numPages)
        {
            if (Page != null)
            {
                Page.gameObject.SetActive(true);
            }

            if (PageCount != null)
            {
                PageCount.gameObject.SetActive(true);
                PageCount.text = formattedPageList.Count().ToString();
            }

            if (PageDivider != null)
            {
                PageDivider.gameObject.SetActive(true);
            }

            SetPageAdvanceNotification(true);
        }

        private void SetPageLabel(int page)
        {
            if (Page != null)
            {
                Page.text = (page).ToString();
            }
        }

        private void HidePageLabel()
        {
            if (Page != null)
            {
                Page.gameObject.SetActive(false);
            }

            if (PageCount != null)
            {
                PageCount.gameObject.SetActive(false);
            }

            if (PageDivider != null)
            {
                PageDivider.gameObject.SetActive(false);
            }

            SetPageAdvanceNotification(false);
        }

        /// <summary>
        /// Splits on form-feed characters, which force page breaks, then fills each segment word by
        /// word. A page closes after the word that makes it reach pageLength characters. Words
        /// split on spaces only, so newlines from FormatText stay inside pages. Example with
        /// pageLength 8 and "one two three": "one two" is 7, below 8, so a space follows; adding
        /// "three" reaches 13, and that whole string becomes the only page. A pageLength of zero or
        /// less keeps the text as one page.
        /// </summary>
        private void CreatePages(string formattedText, int pageLength)
        {
            formattedPageList = new List<string>();

            if (pageLength > 0)
            {
                string[] linePageList = formattedText.Split('\f');

                foreach (string line in linePageList)
                {
                    string[] wordList = line.Split(' ');

                    System.Text.StringBuilder sb = new System.Text.StringBuilder();

                    for (int i = 0; i < wordList.Length; i++)
                    {
                        sb.Append(wordList[i]);

                        if (sb.Length < pageLength)
                        {
                            sb.Append(' ');
                        }
                        else
                        {
                            formattedPageList.Add(sb.ToString());
                            sb.Remove(0, sb.Length);
                        }
                    }

                    // Keeps the partial last page of a segment; an empty remainder right after a
                    // page closes adds nothing.
                    if (sb.Length > 0)
                    {
                        formattedPageList.Add(sb.ToString());
                    }
                }
            }
            else
            {
                formattedPageList.Add(formattedText);
            }

            pageIndex = 0;

            // With a single page the counter and hint are hidden; otherwise the label reads 0
            // until PageBegin takes the first page.
            if (formattedPageList.Count() > 1)
            {
                ShowPageLabel(formattedPageList.Count());
                SetPageLabel(pageIndex);
            }
            else
            {
                HidePageLabel();
            }
        }

        /// <summary>
        /// Pops the front page and counts it. With an empty or missing queue it returns an empty
        /// string and leaves pageIndex alone. The hint stays on only while pages remain after this
        /// one.
        /// </summary>
        private string GetNextPage()
        {
            string currentPage = string.Empty;

            if (formattedPageList != null)
            {
                if (formattedPageList.Count() > 0)
                {
                    currentPage = formattedPageList[0];
                    formattedPageList.RemoveAt(0);
                    pageIndex++;
                }
            }

            SetPageAdvanceNotification(formattedPageList != null && formattedPageList.Count() > 0);

            return currentPage;
        }

        /// <summary>
        /// Variable substitution runs per page at display time, after paging, so the width and
        /// page-length limits apply to the unsubstituted text.
        /// </summary>
        public void PageBegin()
        {
            string tempText = GetNextPage();
            tempText = StringVariableDecoder.Substitute(tempText);

            if (useTypeText)
            {
                Description.text = typeText.Begin(tempText);
            }
            else
            {
                Description.text = tempText;
            }

            SetPageLabel(pageIndex);
        }

        /// <summary>
        /// True when no pages remain queued, including before any description was set.
        /// </summary>
        public bool PageEnd()
        {
            bool pageEnd = true;

            if (formattedPageList != null)
            {
                if (formattedPageList.Count() > 0)
                {
                    pageEnd = false;
                }
            }

            return pageEnd;
        }

        public void PlayEffects()
        {
            foreach (ParticleSystem particleSys in pageTurnVFX)
            {
                particleSys.Play();
            }

            foreach (Animation anim in pageTurnAnim)
            {
                anim.Play();
            }
        }

        /// <summary>
        /// Scale and position go to ParentPopup when it is assigned, matching what SetParentActive
        /// toggles.
        /// </summary>
        private void SetScale(Vector3 scale)
        {
            if (ParentPopup != null)
            {
                ParentPopup.transform.localScale = scale;
            }
            else
            {
                transform.localScale = scale;
            }
        }

        private void SetPosition(Vector2 translation)
        {
            Vector3 pos = new Vector3();

            if (ParentPopup != null)
            {
                pos.x = ParentPopup.transform.position.x + translation.x;
                pos.y = ParentPopup.transform.position.y + translation.y;
                pos.z = ParentPopup.transform.position.z;
                ParentPopup.transform.position = pos;
            }
            else
            {
                pos.x = transform.position.x + translation.x;
                pos.y = transform.position.y + translation.y;
                pos.z = transform.position.z;
                transform.position = pos;
            }
        }

        /// <summary>
        /// Maps transition progress t (0 closed, 1 open) to the window's scale. With curve data
        /// each axis is evaluated from its curve, and a missing curve means 1; without curve data,
        /// scale is lerped between transitionStart and transitionEnd.
        /// </summary>
        private void UpdateTransition(float t)
        {
            if (animationCurveData != null)
            {
                // Scale transition.
                Vector3 scale = new Vector3();

                if (animationCurveData.animCurveScaleX != null)
                {
                    scale.x = animationCurveData.animCurveScaleX.Evaluate(t);
                }
                else
                {
                    scale.x = 1.0f;
                }

                if (animationCurveData.animCurveScaleY != null)
                {
                    scale.y = animationCurveData.animCurveScaleY.Evaluate(t);
                }
                else
                {
                    scale.y = 1.0f;
                }

                // Dont allow scale to go below a certain point so even if the
                // animation is say only position, we can still update it based
                // on animation time.
                scale.z = 1.0f;
                // Mathf.Clamp with the value as its own maximum only raises it to the floor: a
                // curve value of 0 becomes 0.01, while 1.2 stays 1.2.
                scale.x = Mathf.Clamp(scale.x, 0.01f, scale.x);
                scale.y = Mathf.Clamp(scale.y, 0.01f, scale.y);
                SetScale(scale);

                // Position transition.
                Vector2 position = new Vector2();

                if (animationCurveData.animCurvePosX != null)
                {
                    position.x = animationCurveData.animCurvePosX.Evaluate(t);
                }
                else
                {
                    position.x = 0;
                }

                if (animationCurveData.animCurvePosY != null)
                {
                    position.y = animationCurveData.animCurvePosY.Evaluate(t);
                }
                else
                {
                    position.y = 0;
                }
            }
            else
            {
                SetScale(Vector3.Lerp(transitionStart, transitionEnd, t));
            }
        }

        /// <summary>
        /// Delta time comes from realtimeSinceStartup, so the lifetime and transitions keep running
        /// when Time.timeScale is zero, unlike the typing effect. All per-frame work happens only
        /// while isActive.
        /// </summary>
        public void Update()
        {
            float deltaTime = GetDeltaTime();

            if (isActive)
            {
                // A queued toggle changes the button in one frame and clears itself in a later
                // frame once activeSelf matches; if the button already matches, the flag clears at
                // once.
                if (Ok != null)
                {
                    if (SetOkActive)
                    {
                        if (Ok.gameObject.activeSelf)
                        {
                            SetOkActive = false;
                        }
                        else
                        {
                            Ok.gameObject.SetActive(true);
                        }
                    }

                    if (SetOkInactive)
                    {
                        if (!Ok.gameObject.activeSelf)
                        {
                            SetOkInactive = false;
                        }
                        else
                        {
                            Ok.gameObject.SetActive(false);
                        }
                    }
                }

                if (Cancel != null)
                {
                    if (SetCancelActive)
                    {
                        if (Cancel.gameObject.activeSelf)
                        {
                            SetCancelActive = false;
                        }
                        else
                        {
                            Cancel.gameObject.SetActive(true);
                        }
                    }

                    if (SetCancelInactive)
                    {
                        if (!Cancel.gameObject.activeSelf)
                        {
                            SetCancelInactive = false;
                        }
                        else
                        {
                            Cancel.gameObject.SetActive(false);
                        }
                    }
                }

                if (Close != null)
                {
                    if (SetCloseActive)
                    {
                        if (Close.gameObject.activeSelf)
                        {
                            SetCloseActive = false;
                        }
                        else
                        {
                            Close.gameObject.SetActive(true);
                        }
                    }

                    if (SetCloseInactive)
                    {
                        if (!Close.gameObject.activeSelf)
                        {
                            SetCloseInactive = false;
                        }
                        else
                        {
                            Close.gameObject.SetActive(false);
                        }
                    }
                }

                if (currentLifetime > 0)
                {
                    // Example: a lifetime of 3 with a 0.5 s transition closes once time passes 4
                    // s, leaving 3 s fully open between the two transitions.
                    float clipTime = currentLifetime;
                    float transTime = GetTransitionTime();

                    if (transTime > 0)
                    {
                        clipTime += transTime * 2; // Wait both transition in and out times.
                    }

                    // The popup stays active while its close transition plays; it has expired already.
                    if (time > clipTime && !isClosing)
                    {
                        RunRuleEvent("popup_life_expire");
                        ClosePopup();
                    }

                    // Incremented after the check, so a page turn that resets time to zero
                    // restarts the full countdown.
                    time += deltaTime;
                }

                if (transition)
                {
                    float clipTime = GetTransitionTime();

                    if (clipTime > 0)
                    {
                        // Progress is elapsed time over length, reversed while closing. Example
                        // with a 0.5 s transition after 0.1 s: t is 0.2 opening and 0.8 closing.
                        float t = transitionDeltaTime / clipTime;

                        if (isClosing)
                        {
                            t = 1 - t;
                        }

                        UpdateTransition(t);
                    }

                    transitionDeltaTime += deltaTime;

                    // On the frame progress passes the end, the transition snaps to the exact end
                    // pose; a finished closing transition then disables the popup.
                    if (transitionDeltaTime > clipTime)
                    {
                        transitionDeltaTime = clipTime;
                        transition = false;

                        if (isClosing)
                        {
                            UpdateTransition(0);
                            DisablePopup();
                        }
                        else
                        {
                            UpdateTransition(1);
                        }
                    }
                }
                else if ((Description != null) && typeText.IsActive())
                {
                    // Typing is paused while a transition runs. A touch, Space or left click
                    // finishes the current page's typing at once rather than turning the page.
                    if ((Input.touchCount > 0) || Input.GetKeyDown(KeyCode.Space) || Input.GetMouseButtonDown(0))
                    {
                        Description.text = typeText.End();
                    }
                    else
                    {
                        Description.text = typeText.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Final step of closing: it zeroes the clocks and flags and clears the text so the next
        /// SetActive starts from zero, hides the window, then brings back a popup hidden on
        /// activation.
        /// </summary>
        public void DisablePopup()
        {
            if (Description != null)
            {
                Description.text = string.Empty;
            }

            time = 0;
            transitionDeltaTime = 0;
            isActive = false;
            transition = false;
            isClosing = false;
            SetParentActive(false);
            RestoreRelatedPopups();
        }

        /// <summary>
        /// Skips any remaining pages. The background hides immediately. With a transition length,
        /// the closing animation starts once and Update later calls DisablePopup; otherwise the
        /// popup is disabled right away. Repeated calls while closing do not restart the
        /// transition.
        /// </summary>
        public void ClosePopupNow()
        {
            if (Background != null)
            {
                Background.gameObject.SetActive(false);
            }

            float clipTime = GetTransitionTime();

            if (clipTime > 0)
            {
                if (isClosing == false)
                {
                    isClosing = true;
                    transition = true;
                    transitionDeltaTime = 0;
                }
            }
            else
            {
                DisablePopup();
            }
        }

        /// <summary>
        /// Fires popup_close on every call, including calls that only turn a page. While pages
        /// remain, it shows the next one, restarts the lifetime countdown and replays the effects
        /// instead of closing.
        /// </summary>
        public void ClosePopup()
        {
            RunRuleEvent("popup_close");

            if (!PageEnd())
            {
                time = 0;
                PageBegin();
                PlayEffects();
                return;
            }

            if (CloseOnButtonClick)
            {
                ClosePopupNow();
            }
            else if (AreAnyOverlaysHidden())
            {
                // With CloseOnButtonClick off, the window is hidden only when a related popup is
                // waiting to be restored; isActive is left unchanged here.
                SetParentActive(false);
                RestoreRelatedPopups();
            }
        }

        /// <summary>
        /// Both branches set lastTime to the current realtime, so the next call measures a single
        /// frame.
        /// </summary>
        private float GetDeltaTime()
        {
            float deltaTime = 0;

            if (lastTime < 0)
            {
                lastTime = Time.realtimeSinceStartup;
                deltaTime = 0;
            }
            else
            {
                deltaTime = Time.realtimeSinceStartup - lastTime;
                lastTime = Time.realtimeSinceStartup;
            }

            return deltaTime;
        }

        /// <summary>
        /// Does nothing unless a rules handle, a popup definition and its rules list all exist.
        /// </summary>
        public void RunRuleEvent(string eventName)
        {
            if (rulesHandle != null && popupInfo.popupDefinition != null && popupInfo.popupDefinition.rulesList != null)
            {
                rulesHandle.FireEventOnRuleList(eventName, popupInfo.popupDefinition.rulesList);
            }
        }
    }
}
