using UnityEngine;

/// <summary>
/// One achievement (an item of the AchievementCatalog): unlocked once its metric reaches the
/// threshold; a reward opens a perk whose unlock is this achievement.
/// </summary>
[CreateAssetMenu(fileName = "Achievement", menuName = "Witherlight/Achievement")]
public class AchievementSO : ScriptableObject
{
    [Header("Identity")]
    [SerializeField] private string id = "achievement";
    [SerializeField] private string displayName = "Достижение";
    [TextArea][SerializeField] private string description = "";

    [Header("Goal")]
    [Tooltip("The counter this achievement watches.")]
    [SerializeField] private AchievementMetric metric = AchievementMetric.BestSurvivalTime;
    [Tooltip("Unlocked when the metric reaches this value (seconds, containers or kills).")]
    [SerializeField] private float threshold = 1f;

    [Header("Reward")]
    [Tooltip("Id of the perk this achievement opens (its unlock = Achievement with this id). Empty = no reward.")]
    [SerializeField] private string rewardPerkId = "";

    public string Id => id;
    public string DisplayName => displayName;
    public string Description => description;
    public AchievementMetric Metric => metric;
    public float Threshold => threshold;
    public bool HasReward => !string.IsNullOrEmpty(rewardPerkId);
    public string RewardPerkId => rewardPerkId;
}
