using UnityEngine;

/// <summary>
/// The campfire's traffic light. A PURE DERIVED VIEW of LightController.Radius: it maps the radius
/// to red / yellow / green — green while there is plenty of shelter, red once the circle is about
/// to be swallowed. It owns no state and writes nothing to the light.
/// </summary>
public class LightTrafficLight : MonoBehaviour
{
    /// <summary>Which phase the fire's shelter is in right now.</summary>
    public enum State
    {
        Green,
        Yellow,
        Red,
    }

    // ------ Thresholds (read against LightController.Radius) ------
    [Header("Thresholds (read against LightController.Radius)")]
    [Tooltip("radius above this → green (plenty of shelter).")]
    [SerializeField] private float greenThreshold = 4f;
    [Tooltip("radius below this → red (shelter about to vanish). Between the two → yellow.")]
    [SerializeField] private float redThreshold = 2f;

    [Header("Colours")]
    [SerializeField] private Color greenColor = new Color(0.35f, 1f, 0.4f, 1f);
    [SerializeField] private Color yellowColor = new Color(1f, 0.85f, 0.25f, 1f);
    [SerializeField] private Color redColor = new Color(1f, 0.3f, 0.2f, 1f);

    private RunContext ctx;

    /// <summary>Wires shared run state in.</summary>
    public void Init(RunContext context) => ctx = context;

    /// <summary>The shelter state right now, derived from LightController.Radius against
    /// greenThreshold / redThreshold. The radius reads as zero if 'ctx' or its light isn't bound
    /// yet, so an un-Init'd instance reads as Red rather than throwing — the safe/alert default.</summary>
    public State CurrentState
    {
        get
        {
            // Any radius below redThreshold reads as Red, and this includes the 0 substituted for
            // a missing context or light.
            float radius = ctx != null && ctx.Light != null ? ctx.Light.Radius : 0f;
            // The bounds are strict on both sides. A radius exactly equal to either threshold
            // reads as Yellow. If greenThreshold is set below redThreshold, the Green test runs
            // first and wins.
            if (radius > greenThreshold) return State.Green;
            if (radius < redThreshold) return State.Red;
            return State.Yellow;
        }
    }

    /// <summary>The tint for CurrentState — one of the three authored colours above.</summary>
    public Color CurrentColor
    {
        get
        {
            switch (CurrentState)
            {
                case State.Green: return greenColor;
                case State.Red: return redColor;
                // Yellow is the fallback for any state that isn't Green or Red.
                default: return yellowColor;
            }
        }
    }
}
