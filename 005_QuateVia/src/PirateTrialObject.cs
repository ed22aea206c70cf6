/*
 * Adapts a trial answer object to a hot-air balloon. It names the GameObject after its answer
 * item, dims the text of disabled options, and puts the balloon back in its starting state on
 * reset. Activate and Disable set IsDisabled, whose setter recolours the text through
 * UpdateFontTint and pauses any running balloon text fade around the change.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.adaptation;

public class PirateTrialObject : TrialObject
{
    public Color TextColor = Color.white;

    private bool _isDisabled;
    private HotAirBalloon m_balloon;

    public HotAirBalloon Balloon
    {
        get
        {
            if (m_balloon == null)
            {
                m_balloon = GetComponent<HotAirBalloon>();
            }
            return m_balloon;
        }
    }

    public override TrialItem Item
    {
        get
        {
            return base.Item;
        }
        set
        {
            base.Item = value;
            // Clearing the item renames the object to "-", so a reset object never keeps the name
            // of its last answer.
            name = (value == null ? "-" : value.name);
        }
    }

    private void UpdateFontTint()
    {
        if (text != null)
        {
            Color color = TextColor;
            if (IsDisabled)
            {
                // Disabled text keeps 60% of each colour channel but takes the text's current
                // alpha, so a partial fade level survives the tint; white becomes (0.6, 0.6, 0.6).
                color = new Color(color.r * 0.6f, color.g * 0.6f, color.b * 0.6f, text.color.a);
            }

            bool wasFading = false;
            if(Balloon.IsTextFading)
            {
                wasFading = true;
                Balloon.StopTextFade();
            }
            text.color = color;
            if (wasFading)
            {
                Balloon.RestartTextFade();
            }
        }
    }

    protected override void Activate()
    {
        base.Activate();
        IsDisabled = false;
    }

    protected override void Disable()
    {
        base.Disable();
        IsDisabled = true;
    }

    public bool IsDisabled
    {
        get { return _isDisabled; }
        private set
        {
            _isDisabled = value;
            UpdateFontTint();
        }
    }

    public override void ResetTrialObject()
    {
        gameObject.SetClickable(false);
        Item = null;

        transform.localRotation = Quaternion.identity;
        Balloon.FadeText(true, 0f, 0f);
        Balloon.isHit = false;
        Balloon.GetComponent<Collider>().enabled = true;
        Balloon.exploder.ResetExploder();

        base.ResetTrialObject();
    }
}
