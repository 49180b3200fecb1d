using System.Collections.Generic;
using UnityEngine;

/// <summary>The meta shop's content (Resources/MetaCatalog): the perks and the meta skills.</summary>
[CreateAssetMenu(fileName = "MetaCatalog", menuName = "Witherlight/Meta Catalog")]
public class MetaCatalog : ScriptableObject
{
    [Tooltip("Perks in the order the Перки tab lists them.")]
    [SerializeField] private List<PerkSO> perks = new List<PerkSO>();
    [Tooltip("Meta skills in the order the skills tab lists them.")]
    [SerializeField] private List<MetaSkillSO> skills = new List<MetaSkillSO>();

    public IReadOnlyList<PerkSO> Perks => perks;
    public IReadOnlyList<MetaSkillSO> Skills => skills;

    /// <summary>The perk with this id, or null.</summary>
    public PerkSO FindPerk(string id)
    {
        for (int i = 0; i < perks.Count; i++)
            if (perks[i] != null && perks[i].Id == id) return perks[i];
        return null;
    }
}
