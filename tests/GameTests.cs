/*
 * Plays the game end to end through a Host that takes typed commands such as "tap Touch", "wait
 * 0.4" or "net off", then checks scene objects, saved PlayerPrefs and the console text the run
 * printed. Each test object gets a fresh temporary prefs folder, captures Console output and
 * resets a static purchase flag when disposed, so one test cannot leak state into the next. Launch
 * must run before anything that reads host or game. A test may launch several times on the same
 * folder, so later runs read back what earlier ones saved.
 */
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>
/// Plays the game as the start joins it: the scene and host of example/, driven by its typed
/// commands. The stand-ins print what they send, so the output is read back. The engine's and the
/// game's statics are shared, so these tests run one at a time, each with PlayerPrefs of its own.
/// </summary>
public class GameTests : IDisposable
{
    // From Ready, a tap starts the line and a tap 0.1 s later is far off the target.
    private const string gameOver = "tap Touch; wait 0.4; tap Touch; wait 0.5";

    /// <summary>
    /// A random name under the temp path gives this test its own prefs. Dispose deletes it only if
    /// something actually created it.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    /// <summary>
    /// Every Console write from here on lands in this writer and is never cleared. Counts taken
    /// from printed therefore span every launch in the same test.
    /// </summary>
    private readonly StringWriter output = new StringWriter();
    /// <summary>
    /// Saved at construction so Dispose can put the real console back.
    /// </summary>
    private readonly TextWriter console = Console.Out;

    /// <summary>
    /// Null until a launch assigns it. Each relaunch replaces it, and game reads through it, so
    /// game always refers to the newest run.
    /// </summary>
    private Host host;

    public GameTests()
    {
        // Set before any test writes prefs, since some tests call SetInt before their first
        // launch.
        PlayerPrefs.folder = folder;
        Console.SetOut(output);
        // Pins the UI culture so the language pick is repeatable. Under this culture the sprites
        // end in 0, the same as the fallback case. Tests that need another language set it
        // afterwards.
        CultureInfo.CurrentUICulture = CultureInfo.InvariantCulture;
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // The flag is static and outlives the test. One test sets it to true to let a purchase go
        // through.
        StoreController.answersPaid = false;

        // Guarded because a test may finish without saving anything, in which case the folder was
        // never created.
        if (Directory.Exists(folder))
            Directory.Delete(folder, true);
    }

    private GameManager game => host.game;

    private string printed => output.ToString();

    /// <summary>
    /// GS is a private static field, hence the reflection and GetValue(null). Being static, it
    /// carries across relaunches.
    /// </summary>
    private static GameManager.GameState state => (GameManager.GameState)typeof(GameManager).GetField("GS", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

    // How far apart the line and the target are, as the game compares them.
    private float gap => Math.Abs((game.lineTransform.eulerAngles.z - game.targetTransform.eulerAngles.z + 540f) % 360f - 180f);

    // A new run of the app: the network as given, then Awake, Start and the 0.4 s until Ready.
    private void Launch(bool online = true)
    {
        // The same folder is reused, so a second Launch sees the prefs the first run wrote.
        host = new Host(folder);
        // The network is set before host.Launch so that Awake and Start run with it already in
        // place.
        Do(online ? "net on" : "net off");
        host.Launch();
        // 0.1 s more than the 0.4 s to Ready, which leaves a margin.
        Do("wait 0.5");
    }

    private void Do(string commands)
    {
        // Splits on semicolons and trims each piece, so "tap Touch; wait 0.4" becomes "tap Touch"
        // and then "wait 0.4".
        foreach (string command in commands.Split(';'))
            host.Do(command.Trim());
    }

    // Taps on the first frame that the line is within the game's 12.8 degree hit window.
    private void HitTarget()
    {
        // gap folds the difference into 0 to 180 degrees. With the line at 10 and the target at
        // 350, (10 - 350 + 540) % 360 - 180 gives 20. After 300 frames it taps anyway, which would
        // be a miss.
        for (int ii = 0; ii < 300 && gap >= 12.8f; ii++)
            host.Frame();

        Do("tap Touch");
    }

    [Fact]
    public void LaunchPicksTheLanguageSavesDefaultsSignsInAndGetsReady()
    {
        // Builds the host directly instead of calling Launch, so no net command is sent and the
        // run is checked before the Ready wait.
        CultureInfo.CurrentUICulture = new CultureInfo("ko-KR");
        host = new Host(folder);
        host.Launch();

        Assert.Equal(1, PlayerPrefs.GetInt("languageNumber"));
        Assert.Equal("True", PlayerPrefs.GetString("soundEffect"));
        Assert.Equal(new[] { "ask1", "share1", "request1", "invite1", "login1" }, new[] { game.languageCloseUI.spriteName,
            game.languageFacebookShare.spriteName, game.languageFacebookRequest.spriteName, game.languageFacebookInvite.spriteName, game.languageFacebookLogin.spriteName });
        Assert.True(Social.localUser.authenticated);
        Assert.Contains("Analytics event GameIntro", printed);
        Assert.Equal("1", game.stageText.text);

        // The 0.35 s and 0.05 s waits sit on either side of the 0.4 s switch from Time to Ready.
        Do("wait 0.35");
        Assert.Equal(GameManager.GameState.Time, state);
        Do("wait 0.05");
        Assert.Equal(GameManager.GameState.Ready, state);

        // A later run reads the stage and the language back, and reports the stage.
        PlayerPrefs.SetInt("Round", 5);
        // A different culture is set here, so if the sprite still ends in 1 the saved language was
        // used rather than a fresh pick.
        CultureInfo.CurrentUICulture = new CultureInfo("ja-JP");
        Launch();
        // The leaderboard call prints the score that was reported, which should be the saved
        // stage.
        Social.ShowLeaderboardUI();

        Assert.Equal("5", game.stageText.text);
        Assert.Equal("ask1", game.languageCloseUI.spriteName);
        Assert.Contains("YOUR_LEADERBOARD_ID 5", printed);
    }

    [Fact]
    public void LanguageFallsBackToTheFirstWhenNoneMatches()
    {
        CultureInfo.CurrentUICulture = new CultureInfo("de-DE");
        Launch();

        Assert.Equal(0, PlayerPrefs.GetInt("languageNumber"));
        Assert.Equal("ask0", game.languageCloseUI.spriteName);
    }

    [Fact]
    public void ClearingAStageSavesAndReportsTheNextWhileTheColourFades()
    {
        Launch();
        // The first tap leaves Ready, and 0.35 s later play is under way.
        Do("tap Touch; wait 0.35");
        HitTarget();
        // After 0.9 s the background is between the two colours. Another 0.6 s, 1.5 s in all,
        // brings it to bgColor[2].
        Do("wait 0.9");

        Assert.Equal("2", game.stageText.text);
        Assert.Equal(2, PlayerPrefs.GetInt("Round"));
        Assert.NotEqual(game.bgColor[1], game.subCamera.backgroundColor);
        Assert.NotEqual(game.bgColor[2], game.subCamera.backgroundColor);

        Do("wait 0.6");
        Social.ShowLeaderboardUI();

        Assert.Equal(game.bgColor[2], game.subCamera.backgroundColor);
        Assert.Contains("YOUR_LEADERBOARD_ID 2", printed);
    }

    [Fact]
    public void StageNTakesNHitsAndTheLineTurnsBackAfterEach()
    {
        // Stage 9 takes nine hits, and stageText counts the remaining hits down from 9.
        PlayerPrefs.SetInt("Round", 9);
        Launch();
        Do("tap Touch; wait 0.35");

        for (int hits = 1; hits < 9; hits++)
        {
            HitTarget();
            Assert.Equal((9 - hits).ToString(), game.stageText.text);

            // Odd hits turn the line toward larger angles, even ones back.
            float before = game.lineTransform.eulerAngles.z;
            host.Frame();
            // Signed per-frame turn in the range -180 to 180. Before 359 and after 1.67 gives
            // (1.67 - 359 + 540) % 360 - 180 = 2.67, which matches 160/60 to two decimals.
            float turned = (game.lineTransform.eulerAngles.z - before + 540f) % 360f - 180f;
            Assert.Equal(hits % 2 == 1 ? 160f / 60f : -160f / 60f, turned, 2);
        }

        // The ninth hit clears the stage. The 1.5 s wait lets the clear finish before the
        // achievement list is printed.
        HitTarget();
        Do("wait 1.5; tap Achievement");

        Assert.Equal(10, PlayerPrefs.GetInt("Round"));
        Assert.Contains("YOUR_ACHIEVEMENT_ID_STAGE_10 100%", printed);
        // Only the stage-10 achievement may be reported.
        Assert.DoesNotContain("STAGE_30", printed);
    }

    [Fact]
    public void PassingTheTargetLosesThenTapsWaitBeforeARestart()
    {
        Launch();
        Do("tap Touch; wait 0.35");

        // The line turns toward smaller angles; the game ends on the first frame it is more than
        // 9.9 degrees past the target, and not before.
        float passed = 0f;

        // passed is the signed distance from target to line, and it grows positive as the line
        // moves to smaller angles beyond the target.
        while (game.heroUI.spriteName != "fail")
        {
            // Checked before each frame, so no frame with more than 9.9 degrees passes without a
            // loss.
            Assert.True(passed <= 9.9f);
            host.Frame();
            passed = (game.targetTransform.eulerAngles.z - game.lineTransform.eulerAngles.z + 540f) % 360f - 180f;
        }

        Assert.True(passed > 9.9f);
        Assert.Equal(game.overColor, game.subCamera.backgroundColor);

        // A tap straight after the loss is ignored. After 0.4 s a tap restarts.
        Do("tap Touch");
        Assert.Equal("fail", game.heroUI.spriteName);

        Do("wait 0.4; tap Touch");
        Assert.NotEqual("fail", game.heroUI.spriteName);
        Assert.Equal(game.bgColor[1], game.subCamera.backgroundColor);
        // Each game over adds one to overNumber.
        Assert.Equal(1, PlayerPrefs.GetInt("overNumber"));
    }

    [Fact]
    public void ATapHitsWithin12_8DegreesAndMissesBeyond()
    {
        Launch();
        Do("tap Touch; wait 0.35");
        HitTarget();
        Do("wait 2");
        Assert.Equal("2", game.stageText.text);

        // The last frame before the line comes within 12.8 degrees.
        Do("tap Touch; wait 0.35");

        // Stops while one more frame step, 160/60 degrees, would still leave the line outside the
        // window. The tap then falls just short and misses.
        while (gap - 160f / 60f >= 12.8f)
            host.Frame();

        Do("tap Touch");
        Assert.Equal("fail", game.heroUI.spriteName);

        // Across 0: as the line sets off from 0, a target at 355 is 5 degrees away, a hit.
        Launch();
        // The line starts at 0 after a launch. (0 - 355 + 540) % 360 - 180 gives 5, so the
        // wrap-around is what gets tested.
        game.targetTransform.eulerAngles = Vector3.forward * 355f;
        Do("tap Touch");

        // Taps on the first frame in Game, while the line is still near 0.
        while (state != GameManager.GameState.Game)
            host.Frame();

        Do("tap Touch");
        // The saved stage is 2, which needs two hits. A text of 1 means this hit counted.
        Assert.Equal("1", game.stageText.text);
    }

    [Fact]
    public void TheSixthGameOverAsksForAReviewOnceAndTheSeventhShowsAnAd()
    {
        // 5 saved, so the next loss is the sixth.
        PlayerPrefs.SetInt("overNumber", 5);
        Launch();
        Do(gameOver);

        Assert.True(game.evaluationObject.activeSelf);
        Assert.Equal("True", PlayerPrefs.GetString("evaluationBool"));

        // Closes the review panel, starts again and waits, then loses a seventh time.
        Do("tap Close; tap Touch; wait 0.5; " + gameOver);

        Assert.Contains("AdMob shows interstitial", printed);
        // The counter restarts at 0 once the ad has been shown.
        Assert.Equal(0, PlayerPrefs.GetInt("overNumber"));
        Assert.True(game.admob.isInterstitialReady());

        // With no interstitial loaded (launched offline), a Unity video stands in.
        PlayerPrefs.SetInt("overNumber", 6);
        // Launched offline so no interstitial loads. The network comes back before the loss.
        Launch(false);
        Do("net on; " + gameOver);

        Assert.Contains("Unity Ads shows video", printed);
        Assert.True(game.admob.isInterstitialReady());

        // The review flag is read back, so the sixth does not ask again.
        PlayerPrefs.SetInt("overNumber", 5);
        // evaluationBool is already True from earlier in this test.
        Launch();
        Do(gameOver);

        Assert.False(game.evaluationObject.activeSelf);
        // Without the review panel, the sixth loss is still counted.
        Assert.Equal(6, PlayerPrefs.GetInt("overNumber"));

        // Once no-ads is paid, game overs are no longer counted.
        StoreController.answersPaid = true;
        // With answersPaid set, the store accepts the purchase, and the loss that follows leaves
        // overNumber at 6.
        Do("tap Touch; wait 0.5; tap NoADS; " + gameOver);

        Assert.Equal(1, PlayerPrefs.GetInt("NoADS"));
        Assert.Equal(6, PlayerPrefs.GetInt("overNumber"));
    }

    [Fact]
    public void ReviewPanelGoodTwiceOpensTheStorePage()
    {
        Launch();
        // The panel can be opened from its button without any game over.
        Do("tap Evaluation");

        Assert.True(game.evaluationObject.activeSelf);
        Assert.Equal("question0", game.languageEvaluationUI.spriteName);

        // The first Good swaps the panel's sprites and hides its close button.
        Do("tap Good");

        Assert.Equal(new[] { "store0", "rate0", "later0" }, new[] { game.languageEvaluationUI.spriteName, game.languageGoodUI.spriteName, game.languageBadUI.spriteName });
        Assert.False(game.evaluationCloseObject.activeSelf);

        Do("tap Good");

        // The second Good opens the store page and closes the panel along with clickObject.
        Assert.Contains("Application.OpenURL market://details?id=com.zentetec.pop", printed);
        Assert.False(game.evaluationObject.activeSelf);
        Assert.False(game.clickObject.activeSelf);
    }

    [Fact]
    public void ReviewPanelBadLeadsToMailOrShutsAndCloseShuts()
    {
        Launch();
        Do("tap Evaluation; tap Bad");

        Assert.Equal("feedback0", game.languageEvaluationUI.spriteName);

        // After Bad, Good opens a mail link.
        Do("tap Good");

        Assert.Contains("Application.OpenURL mailto:", printed);
        Assert.False(game.evaluationObject.activeSelf);

        Do("tap Evaluation; tap Bad; tap Bad");
        Assert.False(game.evaluationObject.activeSelf);

        Do("tap Evaluation; tap Close");
        Assert.False(game.evaluationObject.activeSelf);
        Assert.False(game.clickObject.activeSelf);
        // One OpenURL across the whole test: Bad twice, or Close, opens nothing.
        Assert.Single(Regex.Matches(printed, "OpenURL"));
    }

    [Fact]
    public void FacebookPanelLogsInAndOutSendsAndCloses()
    {
        Launch();
        // After logging in, the login button shows logout. A second Login switches it back.
        Do("tap Facebook; tap Login");

        Assert.True(game.facebookObject.activeSelf);
        Assert.Equal("logout", game.facebookLogin.spriteName);
        Assert.Equal("logout0", game.languageFacebookLogin.spriteName);

        Do("tap Share; tap Request; tap Invite; tap Login");

        Assert.Contains("Facebook shares https://page.popgame.example/", printed);
        Assert.Contains("Facebook requests Come play", printed);
        Assert.Contains("Facebook invites https://invite.popgame.example/", printed);
        Assert.Equal("login0", game.languageFacebookLogin.spriteName);

        Do("tap Close");
        Assert.False(game.facebookObject.activeSelf);
        Assert.False(game.clickObject.activeSelf);
    }

    [Fact]
    public void FacebookPanelNeedsTheNetworkAndRetriesInit()
    {
        Launch(false);
        Do("tap Facebook");

        Assert.True(game.networkObject.activeSelf);

        // Online but not yet initialised: the network panel again, while init is retried.
        Do("tap Click; net on; tap Facebook");

        // Now online but not yet initialised, so the network panel shows again and the Facebook
        // panel stays shut.
        Assert.True(game.networkObject.activeSelf);
        Assert.False(game.facebookObject.activeSelf);

        // The retried init has finished by this tap, so the panel opens.
        Do("tap Click; tap Facebook");
        Assert.True(game.facebookObject.activeSelf);
    }

    [Fact]
    public void RankAndAchievementsSignInFirstOrAskForTheNetwork()
    {
        // Offline, Rank shows the network panel and no sign-in happens.
        Launch(false);
        Do("tap Rank");

        Assert.True(game.networkObject.activeSelf);
        Assert.False(Social.localUser.authenticated);

        Do("tap Click");

        Assert.False(game.networkObject.activeSelf);
        Assert.False(game.clickObject.activeSelf);

        // Back online, Rank signs in first and then shows the leaderboard.
        Do("net on; tap Rank; tap Achievement");

        Assert.True(Social.localUser.authenticated);
        Assert.Contains("Leaderboard: YOUR_LEADERBOARD_ID 1", printed);
        Assert.Contains("Achievements:", printed);
    }

    [Fact]
    public void RemoveAdsIsRefusedByTheStoreAndNeedsTheNetwork()
    {
        Launch();
        // With answersPaid false, the store declines and NoADS stays 0.
        Do("tap NoADS");

        Assert.Contains("failed: payment declined", printed);
        Assert.Equal(0, PlayerPrefs.GetInt("NoADS"));

        // Offline, the purchase goes no further than the network panel.
        Do("net off; tap NoADS");
        Assert.True(game.networkObject.activeSelf);
    }

    [Fact]
    public void SoundToggleIsSavedAndReadBack()
    {
        Launch();
        Do("tap Sound");

        Assert.Equal("Mute", game.soundUI.spriteName);
        Assert.Equal(0f, AudioListener.volume);
        Assert.Equal("False", PlayerPrefs.GetString("soundEffect"));

        // A relaunch reads the saved False back and mutes again.
        Launch();

        Assert.Equal("Mute", game.soundUI.spriteName);
        Assert.Equal(0f, AudioListener.volume);

        Do("tap Sound");
        // Unmuting sets the volume to 2.
        Assert.Equal(2f, AudioListener.volume);
    }

    [Fact]
    public void BackKeyTogglesTheExitPromptWhereYesQuitsAndNoCloses()
    {
        Launch();
        // Back opens the prompt and a second Back shuts it.
        Do("back");

        Assert.True(game.exitObject.activeSelf);
        Assert.True(game.clickObject.activeSelf);

        Do("back");
        Assert.False(game.exitObject.activeSelf);

        Do("back; tap No");
        Assert.False(game.exitObject.activeSelf);
        Assert.False(game.clickObject.activeSelf);

        Do("back; tap Yes");
        Assert.Contains("Application.Quit", printed);
    }

    [Fact]
    public void BackKeyClosesPanelsThenEndsAGameButNotTheReview()
    {
        Launch();
        // With a panel open, Back shuts it instead of opening the exit prompt.
        Do("tap Facebook; back");

        Assert.False(game.facebookObject.activeSelf);
        Assert.False(game.exitObject.activeSelf);

        Do("net off; tap Rank; back");

        Assert.False(game.networkObject.activeSelf);
        Assert.False(game.clickObject.activeSelf);

        // Back during play ends the run. It passes through Time to Ready and sets the line back to
        // 0.
        Do("tap Touch; wait 0.5; back");

        Assert.Equal(GameManager.GameState.Time, state);
        Do("wait 0.4");
        Assert.Equal(GameManager.GameState.Ready, state);
        Assert.Equal(0f, game.lineTransform.eulerAngles.z);

        // Back leaves the review panel open and does not bring up the prompt.
        Do("tap Evaluation; back");

        Assert.True(game.evaluationObject.activeSelf);
        Assert.False(game.exitObject.activeSelf);
    }

    [Fact]
    public void GoingToTheBackgroundOrQuittingSchedulesTheReminder()
    {
        Launch();
        Do("pause");

        // Going to the background schedules the reminder once.
        Assert.Single(Regex.Matches(printed, "Notification 1 scheduled in 28000"));

        // host.Do returns false for quit. Quitting schedules the reminder a second time.
        Assert.False(host.Do("quit"));
        Assert.Equal(2, Regex.Matches(printed, "Notification 1 scheduled in 28000").Count);
    }

    [Fact]
    public void APressedButtonShowsItUntilReleased()
    {
        Launch();
        // While pressed, the button's TweenScale runs.
        Do("down Rank");

        Assert.True(FindScale("Rank").enabled);

        // Releasing Rank acts and stops its tween. Pressing Sound shows its pressed sprite.
        Do("up Rank; down Sound");

        Assert.False(FindScale("Rank").enabled);
        Assert.Contains("Leaderboard:", printed);
        Assert.Equal("Sound-onClick", game.soundUI.spriteName);

        Do("up Sound");
        Assert.Equal("Mute", game.soundUI.spriteName);
    }

    [Fact]
    public void FingersReleaseTheirOwnButtonsAndASlideOffCancels()
    {
        Launch();
        // The number after the name is the finger. Finger 2 releasing its own button leaves
        // fingers 0 and 1 held.
        Do("down Rank 0; down Sound 1; down Achievement 2; up Achievement 2");

        Assert.True(FindScale("Rank").enabled);
        Assert.False(FindScale("Achievement").enabled);
        Assert.Equal("Sound-onClick", game.soundUI.spriteName);

        Do("up Sound 1");

        Assert.Equal("Mute", game.soundUI.spriteName);
        Assert.True(FindScale("Rank").enabled);

        // Released over another button: both are put back and neither acts.
        Do("up Sound 0; down Sound 3; up Rank 3");

        // Finger 0 let go over Sound and finger 3 over Rank. Both buttons reset and neither acted.
        Assert.False(FindScale("Rank").enabled);
        Assert.Equal("Mute", game.soundUI.spriteName);
        Assert.DoesNotContain("Leaderboard:", printed);
    }

    /// <summary>
    /// Looks a button up by name in GameObject.loaded and takes its TweenScale.
    /// </summary>
    private static TweenScale FindScale(string name) => GameObject.loaded.Find(made => made.name == name).GetComponent<TweenScale>();
}
