/*
 * Holds one skill's authored data as an editor-created asset. The fields are private and set in
 * the inspector, and code reads them only through get-only properties, so nothing in this class
 * changes the asset during a run. Only the type field that matches kind is meaningful for a given
 * node; the others keep whatever the asset holds and are not cleared.
 */
using UnityEngine;

/// <summary>
/// One run skill offered on a level-up card. <see cref="Kind"/> decides which field applies:
/// a <see cref="StatType"/> modifier, a <see cref="WeaponParamType"/> shift on the active weapon,
/// or a <see cref="ReactiveEffectKind"/> behaviour. Each rank applies <see cref="Amount"/> once.
/// </summary>
[CreateAssetMenu(fileName = "SkillNode", menuName = "Witherlight/Skill Node")]
public class SkillNode : ScriptableObject
{
    [Header("Identity")]
    [Tooltip("Stable id, kept in the run snapshot and sent to analytics.")]
    [SerializeField] private string id = "skill";
    [SerializeField] private string displayName = "Навык";
    [TextArea][SerializeField] private string description = "";
    [Tooltip("Card icon; without one the card is tinted by kind.")]
    [SerializeField] private Sprite icon;

    [Header("What it changes")]
    [SerializeField] private SkillKind kind = SkillKind.Stat;
    [Tooltip("Stat nodes: the stat that gets a Tree modifier per rank.")]
    [SerializeField] private StatType statType = StatType.Attack;
    [Tooltip("Stat nodes: how the per-rank amount combines (fractions for the percent kinds).")]
    [SerializeField] private ModType modType = ModType.Flat;
    [Tooltip("WeaponParam nodes: the parameter shifted on the active weapon per rank.")]
    [SerializeField] private WeaponParamType weaponParam = WeaponParamType.ArcAngle;
    [Tooltip("ReactiveEffect nodes: the behaviour created on the first rank.")]
    [SerializeField] private ReactiveEffectKind reactiveEffect = ReactiveEffectKind.KillBurst;

    [Header("Amounts")]
    [Tooltip("Per-rank amount: the stat modifier, the weapon parameter shift, or the effect's " +
             "amount (damage, share, proc chance — each effect reads it its own way).")]
    [SerializeField] private float amount = 1f;
    [Tooltip("Second effect parameter, e.g. the radius of Аура шипов / Взрыв при убийстве. 0 = the effect's default.")]
    [SerializeField] private float amount2;
    [Tooltip("Ranks this node can take in one run.")]
    [Min(1)]
    [SerializeField] private int maxRank = 1;

    public string Id => id;
    public string DisplayName => displayName;
    public string Description => description;
    public Sprite Icon => icon;
    public SkillKind Kind => kind;
    public StatType StatType => statType;
    public ModType ModType => modType;
    public WeaponParamType WeaponParam => weaponParam;
    public ReactiveEffectKind ReactiveEffect => reactiveEffect;
    /// <summary>
    /// No clamp is applied here, so zero or negative amounts reach callers unchanged.
    /// </summary>
    public float Amount => amount;
    public float Amount2 => amount2;
    /// <summary>Never below 1, whatever the asset says.</summary>
    public int MaxRank => Mathf.Max(1, maxRank);
}
