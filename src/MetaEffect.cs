using System;
using UnityEngine;

/// <summary>
/// One bonus of a perk or meta skill: what it raises and by how much. Percent kinds are
/// fractions (0.10 = +10%).
/// </summary>
[Serializable]
public class MetaEffect
{
    [Tooltip("Which starting value of the run this raises.")]
    [SerializeField] private MetaEffectKind kind;
    [Tooltip("How much; percent kinds are fractions (0.10 = +10%).")]
    [SerializeField] private float amount;

    public MetaEffectKind Kind => kind;
    public float Amount => amount;
}
