using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Every run skill a level-up can offer (Resources/SkillTree), read by <see cref="SkillSystem"/>
/// and by <see cref="RunAnalyticsTracker"/> for skill names.
/// </summary>
[CreateAssetMenu(fileName = "SkillTree", menuName = "Witherlight/Skill Tree")]
public class SkillTree : ScriptableObject
{
    [SerializeField] private List<SkillNode> nodes = new List<SkillNode>();

    public IReadOnlyList<SkillNode> Nodes => nodes;
}
