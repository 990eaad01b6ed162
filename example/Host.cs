// The start: plays the engine's part for the game. It builds in code the objects that the scene file
// would hold, calls the behaviours as Unity does (Awake, then Start, then frames at 60 per second:
// Update, then coroutines) and turns typed commands into touches, keys and device events.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using CompleteProject;
using UnityEngine;

public class Host
{
    public readonly GameManager game;

    private readonly MonoBehaviour[] behaviours;
    private readonly GameObject[] popups;

    /// <summary>
    /// Builds the scene with PlayerPrefs kept in prefsFolder. World units are screen pixels, centred
    /// on the camera; a smaller z is nearer the player, so it is hit first.
    /// </summary>
    public Host(string prefsFolder)
    {
        PlayerPrefs.folder = prefsFolder;
        Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
        GameObject.loaded.Clear();

        GameObject root = new GameObject("GameManager");
        game = root.AddComponent<GameManager>();
        game.inApp = new GameObject("Purchaser").AddComponent<Purchaser>();
        behaviours = new MonoBehaviour[] { game, game.inApp };

        game.subCamera = new GameObject("Camera").AddComponent<Camera>();
        game.subCamera.orthographicSize = Screen.height / 2f;
        game.audioPlay = Enumerable.Range(0, 5).Select(ii => root.AddComponent<AudioSource>()).ToArray();
        game.heroPositionCurve = new[] { new AnimationCurve(), new AnimationCurve(), new AnimationCurve() };
        game.pattenScaleCurve = new[] { new AnimationCurve(), new AnimationCurve() };

        game.languageCountry = new[] { "English", "Korean", "Japanese" };
        // The review panel's three steps: the question, then the store and the feedback mail.
        game.evaluationTitleName = new[] { "question", "store", "feedback" };
        game.evaluationGoodName = new[] { "good", "rate", "mail" };
        game.evaluationBadName = new[] { "bad", "later", "nothanks" };
        game.bgColor = new[] { new Color(0.95f, 0.45f, 0.4f), new Color(0.3f, 0.6f, 0.9f), new Color(0.4f, 0.8f, 0.5f), new Color(0.95f, 0.75f, 0.3f), new Color(0.6f, 0.45f, 0.85f) };
        game.overColor = new Color(0.2f, 0.2f, 0.2f);

        // The play area, under everything else.
        Make("Touch", null, 0, 0, 10, Screen.width, Screen.height).tag = "Touch";
        game.bgColorUI = Make("Background", null, 0, 0, 20).AddComponent<UISprite>();
        game.lineTransform = Make("Line", null, 0, 0, 9).transform;
        game.targetTransform = Make("Target", null, 0, 0, 9).transform;
        GameObject stage = Make("Stage", null, 0, 0, 8);
        game.stageText = stage.AddComponent<UILabel>();
        game.stageScaleTween = stage.AddComponent<TweenScale>();
        GameObject hero = Make("Hero", null, 0, 405, 8);
        game.heroUI = hero.AddComponent<UISprite>();
        game.heroPositionTween = hero.AddComponent<TweenPosition>();
        game.ringPositionTween = Make("Ring", null, 0, 0, 8).AddComponent<TweenPosition>();
        GameObject patten = Make("Patten", null, 0, 0, 8);
        game.pattenRotationTween = patten.AddComponent<TweenRotation>();
        game.pattenScaleTween = patten.AddComponent<TweenScale>();
        game.lightAlphaTween = Make("Light", null, 0, 0, 8).AddComponent<TweenAlpha>();
        game.startObject = Make("Start", null, 0, 0, 8);
        game.startPositionTween = game.startObject.AddComponent<TweenPosition>();
        game.startPositionTween.duration = 0.3f;

        // The menu: buttons that scale while pressed, and the sound button that swaps its sprite.
        string[] menu = { "Facebook", "Rank", "Achievement", "Evaluation", "NoADS" };
        for (int ii = 0; ii < menu.Length; ii++)
            Make(menu[ii], null, -300 + 120 * ii, -560, 5, 100, 100).AddComponent<TweenScale>();

        game.soundUI = Sprite("Sound", null, 300, -560, 5, 100, 100, "Sound-on");

        // The dim layer over the play area and the menu; the popups' buttons lie above it.
        game.clickObject = Make("Click", null, 0, 0, 0, Screen.width, Screen.height);
        game.networkObject = Make("Network", null, 0, 0, -1);
        game.exitObject = Make("Exit", null, 0, 0, -1);
        game.languageCloseUI = Sprite("Ask", game.exitObject, 0, 150, -2, 0, 0, "");
        Sprite("Yes", game.exitObject, -150, -200, -5, 200, 100, "yes");
        Sprite("No", game.exitObject, 150, -200, -5, 200, 100, "no");

        game.evaluationObject = Make("Review", null, 0, 0, -1);
        game.evaluationAlphaTween = game.evaluationObject.AddComponent<TweenAlpha>();
        game.evaluationPositionTween = game.evaluationObject.AddComponent<TweenPosition>();
        game.languageEvaluationUI = Sprite("Title", game.evaluationObject, 0, 150, -2, 0, 0, "");
        game.languageGoodUI = Sprite("Good", game.evaluationObject, -150, -200, -5, 200, 100, "");
        game.languageBadUI = Sprite("Bad", game.evaluationObject, 150, -200, -5, 200, 100, "");
        game.evaluationCloseObject = Sprite("Close", game.evaluationObject, 250, 300, -5, 100, 100, "close").gameObject;

        game.facebookObject = Make("FacebookPanel", null, 0, 0, -1);
        game.facebookAlphaTween = game.facebookObject.AddComponent<TweenAlpha>();
        game.facebookPositionTween = game.facebookObject.AddComponent<TweenPosition>();
        game.facebookLogin = Sprite("Login", game.facebookObject, 0, 150, -5, 200, 100, "");
        game.languageFacebookLogin = Sprite("LoginLabel", game.facebookObject, 0, 150, -6, 0, 0, "");
        game.languageFacebookShare = Sprite("Share", game.facebookObject, -220, -200, -5, 200, 100, "");
        game.languageFacebookRequest = Sprite("Request", game.facebookObject, 0, -200, -5, 200, 100, "");
        game.languageFacebookInvite = Sprite("Invite", game.facebookObject, 220, -200, -5, 200, 100, "");
        Sprite("Close", game.facebookObject, 250, 300, -5, 100, 100, "close");

        // Popups start hidden.
        popups = new[] { game.clickObject, game.networkObject, game.exitObject, game.evaluationObject, game.facebookObject };

        foreach (GameObject popup in popups)
            popup.SetActive(false);
    }

    // An object at (x, y, z); with a width it also gets a collider of that size, so that touches find it.
    private static GameObject Make(string name, GameObject parent, float x, float y, float z, float width = 0, float height = 0)
    {
        GameObject made = new GameObject(name);
        made.transform.position = new Vector3(x, y, z);

        if (parent != null)
            made.transform.parent = parent.transform;

        if (width > 0)
            made.AddComponent<BoxCollider2D>().size = new Vector2(width, height);

        return made;
    }

    private static UISprite Sprite(string name, GameObject parent, float x, float y, float z, float width, float height, string spriteName)
    {
        UISprite sprite = Make(name, parent, x, y, z, width, height).AddComponent<UISprite>();
        sprite.spriteName = spriteName;
        return sprite;
    }

    private void Send(string message, params object[] args)
    {
        foreach (MonoBehaviour behaviour in behaviours)
            behaviour.GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(behaviour, args);
    }

    public void Launch()
    {
        Send("Awake");
        Send("Start");
    }

    public void Frame()
    {
        Time.deltaTime = 1f / 60f;
        Time.frameCount++;
        Time.time = Time.frameCount * Time.deltaTime;
        Send("Update");
        Input.touches.Clear();

        foreach (MonoBehaviour behaviour in behaviours)
            behaviour.ResumeCoroutines();
    }

    // Where a finger lands to touch the topmost active object of that name: the screen point of its
    // centre, or null when none is shown.
    private Vector2? Find(string name)
    {
        GameObject found = GameObject.loaded.Where(made => made.name.Equals(name) && made.activeInHierarchy && made.GetComponent<BoxCollider2D>() != null)
            .OrderBy(made => made.transform.position.z).FirstOrDefault();

        if (found == null)
            Console.WriteLine("No " + name + " on the screen");

        return found == null ? null : game.subCamera.WorldToScreenPoint(found.transform.position);
    }

    // One frame with the finger at that point, where there is one.
    private void Touch(Vector2? point, int finger, TouchPhase phase)
    {
        if (point != null)
        {
            Input.touches.Add(new Touch { fingerId = finger, position = point.Value, phase = phase });
            Frame();
        }
    }

    /// <summary>
    /// Carries out one typed command; false once the app is closed.
    /// </summary>
    public bool Do(string command)
    {
        string[] words = command.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string name = words.Length > 1 ? words[1] : "";
        int finger = words.Length > 2 ? int.Parse(words[2]) : 0;

        switch (words.FirstOrDefault())
        {
            case "tap":
                // Released where it was pressed, even if what was pressed has gone.
                Vector2? point = Find(name);
                Touch(point, finger, TouchPhase.Began);
                Touch(point, finger, TouchPhase.Ended);
                break;

            case "down":
                Touch(Find(name), finger, TouchPhase.Began);
                break;

            case "up":
                Touch(Find(name), finger, TouchPhase.Ended);
                break;

            case "wait":
                for (int ii = (int)Math.Round(float.Parse(name, CultureInfo.InvariantCulture) * 60); ii > 0; ii--)
                    Frame();
                break;

            case "back":
                Input.keysHeld.Add(KeyCode.Escape);
                Frame();
                Input.keysHeld.Clear();
                Frame();
                break;

            case "net":
                Application.internetReachability = name.Equals("off") ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                break;

            case "pause":
                Send("OnApplicationPause", true);
                Send("OnApplicationPause", false);
                break;

            case "quit":
                Send("OnApplicationQuit");
                return false;

            default:
                Console.WriteLine("Commands: tap NAME, down NAME [FINGER], up NAME [FINGER], wait SECONDS, back, net on|off, pause, quit");
                break;
        }

        return true;
    }

    /// <summary>
    /// One line of what the screen shows: the stage label, the hero, the line and target angles, the
    /// background, the open panels, then each shown sprite by name and each button held down.
    /// </summary>
    public string ScreenLine()
    {
        Color bg = game.subCamera.backgroundColor;
        StringBuilder line = new StringBuilder(string.Create(CultureInfo.InvariantCulture,
            $"stage {game.stageText.text} | hero {game.heroUI.spriteName} | line {game.lineTransform.eulerAngles.z:F1} target {game.targetTransform.eulerAngles.z:F1} | bg #{(int)(bg.r * 255):X2}{(int)(bg.g * 255):X2}{(int)(bg.b * 255):X2} | open"));

        foreach (GameObject popup in popups.Where(popup => popup.activeSelf))
            line.Append(' ').Append(popup.name);

        line.Append(" |");

        foreach (GameObject shown in GameObject.loaded.Where(made => made.activeInHierarchy))
        {
            UISprite sprite = shown.GetComponent<UISprite>();
            TweenScale scale = shown.GetComponent<TweenScale>();

            if (sprite != null && sprite != game.heroUI && sprite != game.bgColorUI)
                line.Append(' ').Append(shown.name).Append('=').Append(sprite.spriteName);

            else if (scale != null && scale.enabled && shown.GetComponent<BoxCollider2D>() != null)
                line.Append(' ').Append(shown.name).Append(" pressed");
        }

        return line.ToString();
    }
}
