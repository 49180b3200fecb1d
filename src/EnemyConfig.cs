/*
 * Holds one enemy type's tuning as a ScriptableObject asset, exposed through read-only properties
 * that the manager, spawner and death effect read at spawn or death time. Only XpReward is
 * clamped; every other value is passed through exactly as authored. An asset can point to a second
 * config as its enhanced variant, which the spawner mixes in once this type's TierUpTime has
 * passed.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EnemyConfig", menuName = "Witherlight/Enemy Config")]
public class EnemyConfig : ScriptableObject
{
    [Tooltip("Display name / id for this enemy type.")]
    [SerializeField] private string typeName = "Normal";

    [Header("Stats")]
    [SerializeField] private float maxHP = 25f;

    [Tooltip("Move speed in units/sec. Hero is 4 — Normal (2.5) is kiteable.")]
    [SerializeField] private float speed = 2.5f;

    [Tooltip("Damage per second dealt to the hero while in contact.")]
    [SerializeField] private float contactDamage = 10f;

    [Tooltip("Threat weight: how much this type counts toward the field's 'threat mass'. The spawner tops up until the live sum reaches its minimum. A tank counts for several.")]
    [SerializeField] private float spawnWeight = 1f;

    [Tooltip("XP granted when this type dies. Stronger types are worth more — a tank pays out several times a normal. RunProgress reads it off the EnemyDied signal and scales it by the meta XP bonus. Kept ≥0; the leveling curve is authored in these XP units.")]
    [SerializeField] private float xpReward = 1f;

    /// <summary>
    /// A negative authored value reads as 0, so a mistyped -3 grants no XP rather than removing it.
    /// </summary>
    public float XpReward => Mathf.Max(0f, xpReward);

    [Header("Separation")]
    [Tooltip("Physical mass in the soft separation force. Heavier enemies (tanks) push lighter ones aside and barely get pushed themselves — they plough through the crowd.")]
    [SerializeField] private float mass = 1f;

    [Header("Visual")]
    [Tooltip("Body tint for this type so types read at a glance.")]
    [SerializeField] private Color tint = new Color(0.55f, 0.12f, 0.10f, 1f);

    [Tooltip("Uniform body scale for this type — its size also drives the separation/contact radius (bigger = wider spacing). Normal ~0.8, fast smaller, tank larger.")]
    [SerializeField] private float sizeScale = 0.8f;

    [Tooltip("The Enemy prefab carrying THIS type's character model (its own mesh/rig/animations). The EnemyManager pools per prefab, so each type spawns its own model. Leave null to fall back to the manager's default Enemy prefab (that's how the Normal type reuses the base prefab).")]
    [SerializeField] private Enemy modelPrefab;

    [Header("Rank / enhanced tier")]
    [Tooltip("The enhanced (\"+\") variant of this type — a SEPARATE config asset with higher base hp/contactDamage and a distinct look. After TierUpTime the spawner mixes this in ALONGSIDE the base (the base never disappears). Leave null for an already-enhanced config.")]
    [SerializeField] private EnemyConfig enhancedVariant;

    [Tooltip("Run time (seconds) after which the spawner starts mixing this type's enhanced variant in. Per-type (e.g. Normal 240). Ignored when there's no enhanced variant.")]
    [SerializeField] private float tierUpTime = 240f;

    public string TypeName => typeName;
    public float MaxHP => maxHP;
    public float Speed => speed;
    public float ContactDamage => contactDamage;
    /// <summary>
    /// EnemyManager.AliveThreatMass sums this over live enemies, and the spawner tops up until that
    /// sum reaches its floor, so a weight of 3 fills the floor three times faster than 1.
    /// </summary>
    public float SpawnWeight => spawnWeight;
    public float Mass => mass;
    public Color Tint => tint;
    /// <summary>
    /// The death burst emits Max(8, round(22 × scale)) embers, so 0.8 gives 18 and 0.2 is raised to
    /// the minimum of 8.
    /// </summary>
    public float SizeScale => sizeScale;
    /// <summary>
    /// EnemyManager keeps one pool per distinct prefab and uses its default prefab when this is
    /// null.
    /// </summary>
    public Enemy ModelPrefab => modelPrefab;
    public EnemyConfig EnhancedVariant => enhancedVariant;
    /// <summary>
    /// The spawner multiplies this by its tierUpTimeScale, and enhanced spawns count their rank
    /// time from that moment.
    /// </summary>
    public float TierUpTime => tierUpTime;
    public bool HasEnhanced => enhancedVariant != null;
}
