/*
 * Runs a one-button timing game: a line rotates around a circle, each tap must land within 12.8
 * degrees of a target marker, and a stage is cleared after as many hits as its stage number. A
 * static GameState gates taps. Coroutines move it from Ready through Game to Over, using Time as a
 * lock while animations play. Update sends each touch to ClickPosProc on press and ClickPosProcUp
 * on release, which pair up through parallel lists keyed by finger id, so a button acts only when
 * released where it was pressed. Progress, language, sound and ad counters persist in PlayerPrefs,
 * and the same class drives ads, social sign-in, leaderboards and localized sprite names.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using Facebook.Unity;
using UnityEngine.Advertisements;
using UnityEngine.Analytics;
using UnityEngine.SocialPlatforms;
using GooglePlayGames;
using CompleteProject;

public class GameManager : MonoBehaviour
{
    /// <summary>
    /// Whether sound is on; Start loads it from PlayerPrefs after the first launch, and the Sound
    /// button flips and saves it.
    /// </summary>
    private bool soundEffect = true;

    /// <summary>
    /// Ready waits for the first tap, Game has the line rotating, Over waits for a tap to restart,
    /// and Time blocks taps on the play area while a transition animation runs.
    /// </summary>
    public enum GameState
    {
        Ready,
        Game,
        Over,
        Time
    }
    /// <summary>
    /// Static, so it is shared by every GameManager instance; the coroutines write it and the input
    /// handlers read it.
    /// </summary>
    private static GameState GS;

    private Color gradationColor;
    /// <summary>
    /// Last raycast result, reused by both the press and release handlers; ClickPosProcUp compares
    /// it against the hit stored for that finger.
    /// </summary>
    private RaycastHit2D hit;
    private UISprite buttonUI;

    /// <summary>
    /// Edge flag for the Android back key, so holding Escape acts once until the key is released.
    /// </summary>
    private bool backButtonDown;

    private bool evaluationBool;
    /// <summary>
    /// Step of the rating dialog: 0 asks the first question, 1 follows a Good answer and 2 follows
    /// a Bad answer. It indexes the three evaluation name arrays.
    /// </summary>
    private int evaluationNumber;

    /// <summary>
    /// Index into languageCountry, appended to sprite base names to pick the localized sprite.
    /// </summary>
    private int languageNumber;

    /// <summary>
    /// Current stage, starting at 1; it also sets how many hits a round needs and which background
    /// color is used.
    /// </summary>
    private int stage;
    /// <summary>
    /// Hits still needed in this round, shown in stageText and counted down on each accurate tap.
    /// </summary>
    private int stageLife;
    /// <summary>
    /// Signed rotation speed of the line; GameReset sets it to -160 and each hit flips the sign.
    /// </summary>
    private int directionNumber;

    /// <summary>
    /// Count of game overs since the last ad, persisted so the ad cadence survives restarts.
    /// </summary>
    private int overNumber;

    /// <summary>
    /// touchList, numberTrueList and touchHitList are parallel. Entry i holds the finger id,
    /// whether the button is a scale button (true) or a sprite-swap button (false), and the press
    /// raycast for one held touch.
    /// </summary>
    private List<int> touchList = new List<int>();
    private List<bool> numberTrueList = new List<bool>();

    /// <summary>
    /// Original sprite names of pressed sprite buttons, kept in the same order as buttonUIList so
    /// each name can be restored on release.
    /// </summary>
    private List<string> buttonNameList = new List<string>();
    /// <summary>
    /// Shared scratch builder for sprite names; each user clears it with Remove(0, Length) before
    /// building, so no value carries over between callers.
    /// </summary>
    public static StringBuilder stringSum = new StringBuilder();

    /// <summary>
    /// Only the pressed buttons of each kind are kept here and in buttonScaleList, in press order,
    /// so a position in these lists differs from the index in touchList.
    /// </summary>
    private List<UISprite> buttonUIList = new List<UISprite>();
    private List<TweenScale> buttonScaleList = new List<TweenScale>();
    private List<RaycastHit2D> touchHitList = new List<RaycastHit2D>();

    public Camera subCamera;

    public AnimationCurve[] heroPositionCurve;
    /// <summary>
    /// heroPositionCurve[0] is used for drops, [1] for the hop and [2] for the idle loop;
    /// pattenScaleCurve[0] is used on game over and [1] on stage clear.
    /// </summary>
    public AnimationCurve[] pattenScaleCurve;

    /// <summary>
    /// Entries are compared with the string form of Application.systemLanguage.
    /// </summary>
    public string[] languageCountry;
    public string[] evaluationTitleName;
    public string[] evaluationGoodName;
    public string[] evaluationBadName;

    public UISprite languageEvaluationUI;
    public UISprite languageGoodUI;
    public UISprite languageBadUI;
    public UISprite languageCloseUI;

    public UISprite facebookLogin;
    public UISprite languageFacebookShare;
    public UISprite languageFacebookRequest;
    public UISprite languageFacebookInvite;
    public UISprite languageFacebookLogin;

    public UISprite bgColorUI;
    public UISprite heroUI;
    public UISprite soundUI;

    public UILabel stageText;

    public GameObject clickObject;
    public GameObject networkObject;
    public GameObject exitObject;
    public GameObject evaluationObject;
    public GameObject evaluationCloseObject;
    public GameObject facebookObject;

    public GameObject startObject;

    public Transform targetTransform;
    public Transform lineTransform;

    public TweenAlpha evaluationAlphaTween;
    public TweenAlpha facebookAlphaTween;
    public TweenAlpha lightAlphaTween;

    public TweenPosition evaluationPositionTween;
    public TweenPosition facebookPositionTween;
    public TweenPosition startPositionTween;

    public TweenPosition ringPositionTween;
    public TweenPosition heroPositionTween;

    public TweenRotation pattenRotationTween;

    public TweenScale stageScaleTween;
    public TweenScale pattenScaleTween;

    /// <summary>
    /// Element 0 plays on button presses, 1 on stage clear, 2 on game over, and 3 or 4 on play-area
    /// taps depending on the line's direction.
    /// </summary>
    public AudioSource[] audioPlay;

    public Color overColor;
    /// <summary>
    /// Background colors cycled by stage, indexed by stage modulo the array length.
    /// </summary>
    public Color[] bgColor;

    public Purchaser inApp;
    public admob.Admob admob;

    /************************* Function *************************/

    private void Awake()
    {
        Application.targetFrameRate = 60;
        Application.runInBackground = true;
        useGUILayout = false;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();

        FB.Init();

        // Unity Ads is initialized only where supported; GameOver uses its video ad as a fallback.
        if (Advertisement.isSupported == true)
            Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID");

        this.admob = global::admob.Admob.Instance();
        // The close handler is registered before the first load, so closing an interstitial
        // triggers loading the next one.
        admob.interstitialEventHandler += onInterstitialEvent;
        admob.initAdmob("YOUR_ADMOB_BANNER_UNIT_ID", "YOUR_ADMOB_INTERSTITIAL_UNIT_ID");

        admob.loadInterstitial();
    }

    // Use this for initialization
    private void Start()
    {
        // GetInt returns 0 for a missing key, so Round 0 means no saved stage and play starts at
        // stage 1.
        stage = PlayerPrefs.GetInt("Round");
        if (stage.Equals(0))
            stage = 1;

        overNumber = PlayerPrefs.GetInt("overNumber");
        // TryParse leaves false when the key is missing, so the rating prompt is still due on a
        // first run.
        bool.TryParse(PlayerPrefs.GetString("evaluationBool"), out evaluationBool);

        // gameIntroNumber marks the first launch; only then is the language picked from the system
        // language and the default sound setting saved.
        if (PlayerPrefs.GetInt("gameIntroNumber").Equals(0))
        {
            PlayerPrefs.SetInt("gameIntroNumber", 1);

            // Takes the first languageCountry entry equal to the system language name; with no
            // match languageNumber ends at 0.
            for (int ii = 0; ii < languageCountry.Length; ii++)
            {
                if (Application.systemLanguage.ToString().Equals(languageCountry[ii]))
                {
                    languageNumber = ii;
                    break;
                }

                languageNumber = 0;
            }

            PlayerPrefs.SetInt("languageNumber", languageNumber);
            PlayerPrefs.SetString("soundEffect", soundEffect.ToString());
        }

        else
        {
            languageNumber = PlayerPrefs.GetInt("languageNumber");
            bool.TryParse(PlayerPrefs.GetString("soundEffect"), out soundEffect);
        }

        if (soundEffect)
        {
            soundUI.spriteName = "Sound-on";
            AudioListener.volume = 2.0f;
        }

        else
        {
            soundUI.spriteName = "Mute";
            AudioListener.volume = 0.0f;
        }

        // Builds the localized dialog sprite names once languageNumber is known.
        OnInitComplete();

        // Signs in when online, then reports the saved stage through GameService; the callback
        // ignores the success flag.
        if (Application.internetReachability != NetworkReachability.NotReachable && !Social.localUser.authenticated)
            Social.localUser.Authenticate((bool success) =>
            {
                GameService();
                return;
            });

        Analytics.CustomEvent("GameIntro", new Dictionary<string, object>());

        StartCoroutine("GameReset");
    }

    /// <summary>
    /// Opens the rating dialog at its first step, together with clickObject, and replays its fade
    /// and slide tweens.
    /// </summary>
    private void EvaluationReset()
    {
        clickObject.SetActive(true);
        evaluationObject.SetActive(true);
        evaluationCloseObject.SetActive(true);

        evaluationAlphaTween.ResetToBeginning();
        evaluationAlphaTween.PlayForward();
        evaluationPositionTween.ResetToBeginning();
        evaluationPositionTween.PlayForward();

        evaluationNumber = 0;

        EvaluationLanguage();
    }

    /// <summary>
    /// Builds three sprite names from one string by swapping the base name. With a title name "q"
    /// and languageNumber 2 it sets "q2", then replaces "q" to get the good and bad names with the
    /// same suffix.
    /// </summary>
    private void EvaluationLanguage()
    {
        stringSum.Remove(0, stringSum.Length).Append(evaluationTitleName[evaluationNumber]).Append(languageNumber);
        languageEvaluationUI.spriteName = stringSum.ToString();

        stringSum.Replace(evaluationTitleName[evaluationNumber], evaluationGoodName[evaluationNumber]);
        languageGoodUI.spriteName = stringSum.ToString();

        stringSum.Replace(evaluationGoodName[evaluationNumber], evaluationBadName[evaluationNumber]);
        languageBadUI.spriteName = stringSum.ToString();
    }

    /// <summary>
    /// Uses the same base-swap chain as EvaluationLanguage: "ask1" becomes "invite1", "request1",
    /// "share1" and finally the login or logout sprite with the same suffix.
    /// </summary>
    private void OnInitComplete()
    {
        stringSum.Remove(0, stringSum.Length).Append("ask").Append(languageNumber);
        languageCloseUI.spriteName = stringSum.ToString();

        stringSum.Replace("ask", "invite");
        languageFacebookInvite.spriteName = stringSum.ToString();

        stringSum.Replace("invite", "request");
        languageFacebookRequest.spriteName = stringSum.ToString();

        stringSum.Replace("request", "share");
        languageFacebookShare.spriteName = stringSum.ToString();

        if (FB.IsLoggedIn)
            facebookLogin.spriteName = "logout";

        else
            facebookLogin.spriteName = "login";

        // The last step depends on the login state chosen above, so facebookLogin must be set
        // before this replace.
        stringSum.Replace("share", facebookLogin.spriteName);
        languageFacebookLogin.spriteName = stringSum.ToString();
    }

    /// <summary>
    /// Reloads an interstitial as soon as one is closed, so one can be ready the next time GameOver
    /// shows an ad.
    /// </summary>
    void onInterstitialEvent(string eventName, string msg)
    {
        if (eventName.Equals(global::admob.AdmobEvent.onAdClosed))
            admob.loadInterstitial();
    }

    /// <summary>
    /// Login callback; it changes the button only when login succeeded, so a failed or cancelled
    /// login leaves the labels unchanged.
    /// </summary>
    private void HandleResult(IResult result)
    {
        if (FB.IsLoggedIn)
        {
            stringSum.Remove(0, stringSum.Length).Append("logout").Append(languageNumber);
            languageFacebookLogin.spriteName = stringSum.ToString();
            facebookLogin.spriteName = "logout";
        }
    }

    /// <summary>
    /// Places the target 60 to 150 degrees ahead of the line in its direction of travel. With
    /// directionNumber -160 and the line at 0, a roll of 90 gives -90, which reads back as 270.
    /// </summary>
    private void TargetReset()
    {
        targetTransform.eulerAngles = lineTransform.eulerAngles + Vector3.forward * UnityEngine.Random.Range(60f, 150f) * (directionNumber > 0 ? 1 : -1);
    }

    // Update is called once per frame
    private void Update()
    {
        // Each touch is routed by phase; moved and stationary phases are ignored, so a press is
        // matched to its release by finger id alone.
        for (int ii = 0; ii < Input.touchCount; ii++)
        {
            Touch touch = Input.GetTouch(ii);

            if (touch.phase.Equals(TouchPhase.Began))
                ClickPosProc(touch);

            else if (touch.phase.Equals(TouchPhase.Ended))
                ClickPosProcUp(touch);
        }

        // Back-key handling runs only on Android and is ignored while the rating dialog is open.
        if (Application.platform.Equals(RuntimePlatform.Android))
        {
            if (!evaluationObject.activeSelf)
            {
                if (Input.GetKey(KeyCode.Escape))
                {
                    if (!backButtonDown)
                    {
                        backButtonDown = true;
                        // state ends up as clickObject's new visibility: false when a panel closes
                        // or a round resets, and the exit dialog's visibility when that dialog
                        // toggles.
                        bool state = false;

                        // Closes the topmost panel first; with none open, a round in progress is
                        // abandoned by restarting it, and only in Ready does back toggle the exit
                        // dialog.
                        if (networkObject.activeSelf)
                            networkObject.SetActive(state);

                        else if (facebookObject.activeSelf)
                            facebookObject.SetActive(state);

                        else if (!GS.Equals(GameState.Ready))
                            StartCoroutine("GameReset");

                        else
                        {
                            exitObject.SetActive(!exitObject.activeSelf);
                            state = exitObject.activeSelf;
                        }

                        clickObject.SetActive(state);
                    }
                }

                else if (backButtonDown)
                    backButtonDown = false;
            }
        }
    }

    private void ClickPosProc(Touch touch)
    {
        // A zero-direction raycast acts as a point query for the collider under the touch.
        hit = Physics2D.Raycast(subCamera.ScreenToWorldPoint(touch.position), Vector2.zero);
        Transform hitTransform = hit.transform;

        if (hitTransform != null)
        {
            // Objects tagged Touch form the play area. Taps there drive the round according to GS,
            // and taps while GS is Time do nothing.
            if (hitTransform.CompareTag("Touch"))
            {
                if (GS.Equals(GameState.Ready))
                {
                    StartCoroutine("GamePlay");
                    audioPlay[3].Play();
                }

                else if (GS.Equals(GameState.Game))
                {
                    if (directionNumber > 0)
                        audioPlay[3].Play();

                    else
                        audioPlay[4].Play();

                    if (Mathf.Abs(Mathf.DeltaAngle(lineTransform.eulerAngles.z, targetTransform.eulerAngles.z)) < 12.8f)
                    {
                        stageLife--;
                        stageText.text = stageLife.ToString();

                        // The round ends after stage hits, since stageLife starts at stage.
                        if (stageLife <= 0)
                            StartCoroutine("GameClear");

                        else
                        {
                            // Reversing direction before TargetReset puts the new target ahead of
                            // the line in its new direction.
                            directionNumber *= -1;
                            TargetReset();
                            heroUI.spriteName = UnityEngine.Random.Range(0, 11).ToString();
                            StartCoroutine("HeroPositionMove");
                        }
                    }

                    else
                        StartCoroutine("GameOver");
                }

                else if (GS.Equals(GameState.Over))
                    StartCoroutine("GameReset");
            }

            else if (hitTransform.name.Equals("Click"))
            {
                // Tapping the backdrop dismisses only the network panel; other panels need their
                // own close buttons.
                if (networkObject.activeSelf)
                {
                    clickObject.SetActive(false);
                    networkObject.SetActive(false);
                }
            }

            else
            {
                // Buttons come in two kinds: those with a TweenScale animate on press, and plain
                // sprites swap to a pressed sprite name.
                TweenScale tweenScale = hitTransform.GetComponent<TweenScale>();

                if (tweenScale != null)
                {
                    // A button already held by another finger is ignored, so each pressed button
                    // has one entry.
                    if (!buttonScaleList.Contains(tweenScale))
                    {
                        tweenScale.PlayForward();

                        buttonScaleList.Add(tweenScale);

                        numberTrueList.Add(true);
                        touchList.Add(touch.fingerId);
                        touchHitList.Add(hit);

                        audioPlay[0].Play();
                    }
                }

                else
                {
                    buttonUI = hitTransform.GetComponent<UISprite>();

                    if ((buttonUI != null) && !buttonUIList.Contains(buttonUI))
                    {
                        buttonNameList.Add(buttonUI.spriteName);
                        stringSum.Remove(0, stringSum.Length);

                        // Toggles the "Click" marker: "Sound-on" becomes "Sound-onClick", and a
                        // name already containing Click has it removed.
                        if (buttonNameList[buttonNameList.Count - 1].Contains("Click"))
                            stringSum.Append(buttonNameList[buttonNameList.Count - 1].Replace("Click", string.Empty));

                        else
                        {
                            stringSum.Append(buttonNameList[buttonNameList.Count - 1]);
                            stringSum.Append("Click");
                        }

                        buttonUI.spriteName = stringSum.ToString();
                        buttonUIList.Add(buttonUI);

                        numberTrueList.Add(false);
                        touchList.Add(touch.fingerId);
                        touchHitList.Add(hit);

                        audioPlay[0].Play();
                    }
                }
            }
        }
    }

    private void ClickPosProcUp(Touch touch)
    {
        // Releases with no recorded press, such as taps on the play area, are ignored.
        if (touchList.Contains(touch.fingerId))
        {
            int index = touchList.IndexOf(touch.fingerId);
            // The touch lists hold both button kinds, but the button lists hold one kind each, so
            // the position is the count of same-kind entries before index. With numberTrueList
            // [false, true, false] and index 2, one false comes first, so buttonUIList[1] is used.
            int ii = 0;

            if (numberTrueList[index])
            {
                for (int jj = 0; jj < index; jj++)
                {
                    if (numberTrueList[jj])
                        ii++;
                }

                // Snaps the scale back and disables the tweener, so the button returns to rest.
                buttonScaleList[ii].ResetToBeginning();
                buttonScaleList[ii].enabled = false;
                buttonScaleList.RemoveAt(ii);
            }

            else
            {
                for (int jj = 0; jj < index; jj++)
                {
                    if (!numberTrueList[jj])
                        ii++;
                }

                // Restores the sprite name saved on press.
                buttonUIList[ii].spriteName = buttonNameList[ii];
                buttonUIList.RemoveAt(ii);
                buttonNameList.RemoveAt(ii);
            }

            hit = Physics2D.Raycast(subCamera.ScreenToWorldPoint(touch.position), Vector2.zero);
            Transform hitTransform = hit.transform;

            if (hitTransform != null)
            {
                string hitName = hitTransform.name;

                // The button acts only when the release lands within 0.2 world units of the press
                // point on the same object, so dragging off a button cancels it.
                if (Vector3.Distance(touchHitList[index].point, hit.point) < 0.2f)
                {
                    if (touchHitList[index].transform.Equals(hit.transform))
                    {
                        // Open dialogs are checked in order and take the tap, so main-screen
                        // buttons under a dialog do not fire.
                        if (exitObject.activeSelf)
                        {
                            if (hitName.Equals("Yes"))
                                Application.Quit();

                            else if (hitName.Equals("No"))
                            {
                                clickObject.SetActive(false);
                                exitObject.SetActive(false);
                            }
                        }

                        else if (evaluationObject.activeSelf)
                        {
                            // Good at step 0 moves to step 1 and hides Close; a second Good opens
                            // the store page from step 1 or a mail link from step 2.
                            if (hitName.Equals("Good"))
                            {
                                if (evaluationNumber.Equals(0))
                                {
                                    evaluationNumber = 1;
                                    evaluationCloseObject.SetActive(false);
                                }

                                else if (evaluationNumber.Equals(1))
                                {
                                    Application.OpenURL("market://details?id=com.zentetec.pop");
                                    clickObject.SetActive(false);
                                    evaluationObject.SetActive(false);
                                }

                                else
                                {
                                    Application.OpenURL("mailto:feedback@popgame.example");
                                    clickObject.SetActive(false);
                                    evaluationObject.SetActive(false);
                                }
                            }

                            else if (hitName.Equals("Bad"))
                            {
                                // Bad at step 0 moves to step 2; at later steps it just closes the
                                // dialog.
                                if (evaluationNumber.Equals(0))
                                {
                                    evaluationNumber = 2;
                                    evaluationCloseObject.SetActive(false);
                                }

                                else
                                {
                                    clickObject.SetActive(false);
                                    evaluationObject.SetActive(false);
                                }
                            }

                            else if (hitName.Equals("Close"))
                            {
                                clickObject.SetActive(false);
                                evaluationObject.SetActive(false);
                            }

                            // Refreshes the dialog sprites for the new step; after a close it only
                            // changes hidden sprites.
                            EvaluationLanguage();
                        }

                        else if (facebookObject.activeSelf)
                        {
                            if (hitName.Equals("Login"))
                            {
                                // HandleResult updates the button once login completes; logging
                                // out updates it here at once.
                                if (!FB.IsLoggedIn)
                                    FB.LogInWithReadPermissions(new List<string>() { "public_profile", "email", "user_friends" }, HandleResult);

                                else
                                {
                                    FB.LogOut();

                                    facebookLogin.spriteName = "login";
                                    stringSum.Remove(0, stringSum.Length).Append(facebookLogin.spriteName).Append(languageNumber);
                                    languageFacebookLogin.spriteName = stringSum.ToString();
                                }
                            }

                            else if (hitName.Equals("Share"))
                                FB.ShareLink(new Uri("https://page.popgame.example/"));

                            else if (hitName.Equals("Request"))
                                FB.AppRequest("Come play Pop The ZenteTec!");

                            else if (hitName.Equals("Invite"))
                                FB.Mobile.AppInvite(new Uri("https://invite.popgame.example/"));

                            else if (hitName.Equals("Close"))
                            {
                                clickObject.SetActive(false);
                                facebookObject.SetActive(false);
                            }
                        }

                        else if (hitName.Equals("Facebook"))
                        {
                            // clickObject is shown whichever panel opens next.
                            clickObject.SetActive(true);

                            if (Application.internetReachability != NetworkReachability.NotReachable)
                            {
                                if (FB.IsInitialized)
                                {
                                    facebookObject.SetActive(true);

                                    facebookAlphaTween.ResetToBeginning();
                                    facebookAlphaTween.PlayForward();
                                    facebookPositionTween.ResetToBeginning();
                                    facebookPositionTween.PlayForward();
                                }

                                else
                                {
                                    // Retries SDK initialization and shows the network panel for
                                    // this tap; a later tap opens the Facebook panel once
                                    // FB.IsInitialized is true.
                                    FB.Init();
                                    networkObject.SetActive(true);
                                }
                            }

                            else
                                networkObject.SetActive(true);
                        }

                        else if (hitName.Equals("Rank"))
                        {
                            if (Application.internetReachability != NetworkReachability.NotReachable)
                            {
                                // Signs in first when needed, and GameService reports the stage
                                // before the leaderboard opens; the callback does not check
                                // success.
                                if (Social.localUser.authenticated)
                                    Social.ShowLeaderboardUI();

                                else
                                    Social.localUser.Authenticate((bool success) =>
                                    {
                                        GameService();
                                        Social.ShowLeaderboardUI();
                                        return;
                                    });
                            }

                            else
                            {
                                clickObject.SetActive(true);
                                networkObject.SetActive(true);
                            }
                        }

                        else if (hitName.Equals("Achievement"))
                        {
                            if (Application.internetReachability != NetworkReachability.NotReachable)
                            {
                                if (Social.localUser.authenticated)
                                    Social.ShowAchievementsUI();

                                else
                                    Social.localUser.Authenticate((bool success) =>
                                    {
                                        GameService();
                                        Social.ShowAchievementsUI();
                                        return;
                                    });
                            }

                            else
                            {
                                clickObject.SetActive(true);
                                networkObject.SetActive(true);
                            }
                        }

                        else if (hitName.Equals("Evaluation"))
                            EvaluationReset();

                        else if (hitName.Equals("NoADS"))
                        {
                            // Starts the no-ads purchase; GameOver shows ads only while the NoADS
                            // preference is 0.
                            if (Application.internetReachability != NetworkReachability.NotReachable)
                                inApp.BuyNonConsumable();

                            else
                            {
                                clickObject.SetActive(true);
                                networkObject.SetActive(true);
                            }
                        }

                        else if (hitName.Equals("Sound"))
                        {
                            soundEffect = !soundEffect;

                            if (soundEffect)
                            {
                                soundUI.spriteName = "Sound-on";
                                AudioListener.volume = 2.0f;
                            }

                            else
                            {
                                soundUI.spriteName = "Mute";
                                AudioListener.volume = 0.0f;
                            }

                            // Saved as the bool's string form, which Start reads back with
                            // TryParse.
                            PlayerPrefs.SetString("soundEffect", soundEffect.ToString());
                        }
                    }
                }
            }

            // The three parallel entries for this finger are removed last, because index was still
            // needed above to look up the press hit.
            numberTrueList.RemoveAt(index);
            touchList.RemoveAt(index);
            touchHitList.RemoveAt(index);
        }
    }

    /// <summary>
    /// Reports the stage as the leaderboard score and unlocks each achievement whose threshold the
    /// stage has reached, with 100 marking it complete. The checks are independent, so stage 75
    /// reports the 10 through 70 achievements on every call.
    /// </summary>
    private void GameService()
    {
        Social.ReportScore(stage, "YOUR_LEADERBOARD_ID", (bool success) => { return; });

        if (stage >= 10)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_10", 100.0f, (bool success) => { return; });

        if (stage >= 30)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_30", 100.0f, (bool success) => { return; });

        if (stage >= 50)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_50", 100.0f, (bool success) => { return; });

        if (stage >= 70)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_70", 100.0f, (bool success) => { return; });

        if (stage >= 80)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_80", 100.0f, (bool success) => { return; });

        if (stage >= 110)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_110", 100.0f, (bool success) => { return; });

        if (stage >= 130)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_130", 100.0f, (bool success) => { return; });

        if (stage >= 150)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_150", 100.0f, (bool success) => { return; });

        if (stage >= 170)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_170", 100.0f, (bool success) => { return; });

        if (stage >= 200)
            Social.ReportProgress("YOUR_ACHIEVEMENT_ID_STAGE_200", 100.0f, (bool success) => { return; });
    }

    private void OnApplicationQuit()
    {
        LocalNotificationPush();
    }

    /// <summary>
    /// Runs on pause as well as on quit, so leaving the app by backgrounding also queues the
    /// notification.
    /// </summary>
    private void OnApplicationPause(bool pause)
    {
        if (pause)
            LocalNotificationPush();
    }

    private void LocalNotificationPush()
    {
        LocalNotification.SendNotification(1, 28000, "Pop The ZenteTec", "Come play Pop The ZenteTec!", new Color32(255, 68, 68, 255), true, true, true);
    }

    /// <summary>
    /// Sets GS to Time for the 0.4 second intro, so taps cannot start play before the hero lands.
    /// It also stops Gradation, which loops until stopped, and sets the stage color directly.
    /// </summary>
    private IEnumerator GameReset()
    {
        GS = GameState.Time;
        StopCoroutine("Gradation");

        // Picks the color by stage modulo the array length: with 5 colors, stage 7 uses
        // bgColor[2].
        subCamera.backgroundColor = bgColor[stage % bgColor.Length];
        bgColorUI.color = bgColor[stage % bgColor.Length];
        heroUI.spriteName = UnityEngine.Random.Range(0, 11).ToString();

        heroPositionTween.from = Vector3.zero;
        heroPositionTween.to = Vector3.up * 405f;
        heroPositionTween.animationCurve = heroPositionCurve[0];
        heroPositionTween.duration = 0.4f;
        heroPositionTween.style = UITweener.Style.Once;
        heroPositionTween.ResetToBeginning();
        heroPositionTween.PlayForward();

        startPositionTween.from = Vector3.down * 550f;
        startPositionTween.to = Vector3.zero;
        startPositionTween.ResetToBeginning();
        startPositionTween.PlayForward();

        lightAlphaTween.ResetToBeginning();
        lightAlphaTween.PlayForward();

        // Each round restarts with the line at 0, turning at -160, and needs stage hits.
        directionNumber = -160;
        stageLife = stage;
        stageText.text = stageLife.ToString();
        lineTransform.eulerAngles = Vector3.zero;
        TargetReset();

        // Waits for the drop-in before accepting taps, then starts the idle bob, looping between
        // heights 405 and 420 every 1.5 seconds.
        yield return new WaitForSeconds(heroPositionTween.duration);
        GS = GameState.Ready;
        heroPositionTween.from = Vector3.up * 405f;
        heroPositionTween.to = Vector3.up * 420f;
        heroPositionTween.animationCurve = heroPositionCurve[2];
        heroPositionTween.duration = 1.5f;
        heroPositionTween.style = UITweener.Style.Loop;
        heroPositionTween.ResetToBeginning();
        heroPositionTween.PlayForward();
    }

    /// <summary>
    /// Slides the start element out, waits for its tween, then starts LineMove, which sets GS to
    /// Game. GS stays Time in between, so taps are ignored.
    /// </summary>
    private IEnumerator GamePlay()
    {
        GS = GameState.Time;
        startPositionTween.from = Vector3.zero;
        startPositionTween.to = Vector3.down * 550f;
        startPositionTween.ResetToBeginning();
        startPositionTween.PlayForward();

        yield return new WaitForSeconds(startPositionTween.duration);
        StartCoroutine("LineMove");
    }

    /// <summary>
    /// Drops the hero, advances and saves the stage, reports it, and starts the color blend. The
    /// stage label switches halfway through the ring tween, and the next round starts when the
    /// tween ends.
    /// </summary>
    private IEnumerator GameClear()
    {
        GS = GameState.Time;
        heroPositionTween.from = Vector3.up * 405f;
        heroPositionTween.to = Vector3.zero;
        heroPositionTween.animationCurve = heroPositionCurve[0];
        heroPositionTween.duration = 0.4f;
        heroPositionTween.style = UITweener.Style.Once;
        heroPositionTween.ResetToBeginning();
        heroPositionTween.PlayForward();

        yield return new WaitForSeconds(heroPositionTween.duration);

        // Saving before GameService keeps the reported score and the saved Round equal.
        stage++;
        PlayerPrefs.SetInt("Round", stage);
        GameService();

        StartCoroutine("Gradation");
        audioPlay[1].Play();

        yield return new WaitForSeconds(ringPositionTween.duration * 0.5f);
        stageText.text = stage.ToString();

        yield return new WaitForSeconds(ringPositionTween.duration * 0.5f);
        StartCoroutine("GameReset");
    }

    /// <summary>
    /// Runs on a miss, from either a mistimed tap or LineMove. Setting GS to Time first blocks
    /// further taps and makes LineMove exit.
    /// </summary>
    private IEnumerator GameOver()
    {
        GS = GameState.Time;
        subCamera.backgroundColor = overColor;
        bgColorUI.color = overColor;
        heroUI.spriteName = "fail";

        pattenScaleTween.to = Vector3.one * 6;
        pattenScaleTween.animationCurve = pattenScaleCurve[0];
        pattenScaleTween.duration = 0.4f;
        pattenScaleTween.ResetToBeginning();
        pattenScaleTween.PlayForward();

        StartCoroutine("HeroPositionMove");
        StopCoroutine("LineMove");

        audioPlay[2].Play();

        yield return new WaitForSeconds(pattenScaleTween.duration);
        GS = GameState.Over;

        // Ads run only while NoADS is 0. Every seventh game over shows an interstitial, or a Unity
        // video when none is loaded. The sixth shows the rating prompt once, since evaluationBool
        // is saved.
        if (PlayerPrefs.GetInt("NoADS").Equals(0))
        {
            overNumber++;

            if (overNumber >= 7)
            {
                overNumber = 0;

                if (this.admob.isInterstitialReady())
                    this.admob.showInterstitial();

                else
                {
                    this.admob.loadInterstitial();

                    if (Advertisement.IsReady("video"))
                        Advertisement.Show("video");
                }
            }

            else if (overNumber.Equals(6) && !evaluationBool)
            {
                evaluationBool = true;
                PlayerPrefs.SetString("evaluationBool", evaluationBool.ToString());
                EvaluationReset(); 
            }

            PlayerPrefs.SetInt("overNumber", overNumber);
        }
    }

    /// <summary>
    /// Makes a 0.3 second hop to height 300, then starts the 405 to 420 idle loop. from is not set
    /// here, so the hop starts from whatever from the last setup left.
    /// </summary>
    private IEnumerator HeroPositionMove()
    {
        heroPositionTween.to = Vector3.up * 300f;
        heroPositionTween.animationCurve = heroPositionCurve[1];
        heroPositionTween.duration = 0.3f;
        heroPositionTween.style = UITweener.Style.Once;
        heroPositionTween.ResetToBeginning();
        heroPositionTween.PlayForward();

        lightAlphaTween.ResetToBeginning();
        lightAlphaTween.PlayForward();

        yield return new WaitForSeconds(heroPositionTween.duration);
        heroPositionTween.to = Vector3.up * 420f;
        heroPositionTween.animationCurve = heroPositionCurve[2];
        heroPositionTween.duration = 1.5f;
        heroPositionTween.style = UITweener.Style.Loop;
        heroPositionTween.ResetToBeginning();
        heroPositionTween.PlayForward();
    }

    /// <summary>
    /// Blends from the previous stage's color to the new one. GameClear calls it after stage++, so
    /// stage - 1 is the old stage; with 5 colors and stage 6 it blends bgColor[0] to bgColor[1].
    /// </summary>
    private IEnumerator Gradation()
    {
        int nowColor = (stage - 1) % bgColor.Length;
        int newColor = stage % bgColor.Length;

        float timer = 0;

        ringPositionTween.ResetToBeginning();
        ringPositionTween.PlayForward();

        pattenRotationTween.ResetToBeginning();
        pattenRotationTween.PlayForward();

        pattenScaleTween.to = Vector3.one * 3;
        pattenScaleTween.animationCurve = pattenScaleCurve[1];
        pattenScaleTween.duration = 2.0f;
        pattenScaleTween.ResetToBeginning();
        pattenScaleTween.PlayForward();

        // timer grows by 0.5 per second and reaches 1 after 2 seconds. Color.Lerp clamps t, so the
        // color then holds until GameReset stops this loop.
        while (true)
        {
            gradationColor = Color.Lerp(bgColor[nowColor], bgColor[newColor], timer);
            subCamera.backgroundColor = gradationColor;
            bgColorUI.color = gradationColor;

            yield return null;
            timer += (Time.deltaTime * 0.5f);
        }
    }

    /// <summary>
    /// Advances the line each frame while GS is Game and ends the round if the line passes the
    /// target by more than 9.9 degrees.
    /// </summary>
    private IEnumerator LineMove()
    {
        GS = GameState.Game;
        Vector3 lineVector = Vector3.zero;

        while (true)
        {
            yield return null;
            // directionNumber is in degrees per second, and its sign picks the rotation direction.
            // -160 turns 160 degrees per second toward smaller angles.
            lineVector.z += directionNumber * Time.deltaTime;

            if (lineVector.z >= 360f)
                lineVector.z -= 360f;

            else if (lineVector.z < 0f)
                lineVector.z += 360f;

            // Exits as soon as another coroutine changes GS, before the line is moved.
            if (!GS.Equals(GameState.Game))
                yield break;

            lineTransform.eulerAngles = lineVector;

            float targetZ = targetTransform.eulerAngles.z;
            float distanceZ;

            // distanceZ is how far the line has passed the target in its direction of travel:
            // negative before reaching it, positive after.
            if (directionNumber > 0)
                distanceZ = lineVector.z - targetZ;

            else
                distanceZ = targetZ - lineVector.z;

            if (distanceZ > 180f)
                distanceZ -= 360f;

            else if (distanceZ < -180f)
                distanceZ += 360f;

            if (distanceZ > 9.9f)
                StartCoroutine("GameOver");
        }
    }
}
