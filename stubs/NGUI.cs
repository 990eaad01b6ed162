// Stand-in for NGUI (a renderer): sprites, labels and tweens keep what the game sets on them and
// whether a tween plays; nothing is drawn or animated.
using UnityEngine;

public class UISprite : Behaviour
{
    public string spriteName;
    public Color color;
}

public class UILabel : Behaviour
{
    public string text;
}

public class UITweener : Behaviour
{
    public enum Style
    {
        Once,
        Loop
    }

    public float duration = 1f;
    public Style style;
    public AnimationCurve animationCurve;

    // A tween plays while it is enabled, so one that was never played stays still.
    public UITweener()
    {
        enabled = false;
    }

    public void PlayForward()
    {
        enabled = true;
    }

    // Nothing moves here, so there is no progress to put back.
    public void ResetToBeginning()
    {
    }
}

public class TweenAlpha : UITweener
{
}

public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;
}

public class TweenRotation : UITweener
{
}

public class TweenScale : UITweener
{
    public Vector3 to;
}
