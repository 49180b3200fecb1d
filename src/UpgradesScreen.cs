using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// The permanent-upgrades shop. Binds the authored "UpgradesPanel" through its UpgradesFrameView (as
/// RecordsScreen binds ScreenFrameView): BACK, the ◇ balance, the perks / skills tabs and the perk
/// slots. Rows come from the prefab UI/Rows/UpgradeRow; a row's button is named "Perk_&lt;id&gt;" or
/// "Skill_&lt;id&gt;". Perks: buy (then worn at once if a slot is free), wear, level up while worn, take
/// off at max level or by tapping its slot. Skills: buy the next level. Every change is saved.
/// </summary>
public class UpgradesScreen
{
    static readonly Color TabOn = new Color(0.45f, 0.32f, 0.12f, 0.98f);
    static readonly Color TabOff = new Color(0.16f, 0.15f, 0.17f, 0.98f);
    static readonly Color ActionOn = new Color(0.30f, 0.19f, 0.08f, 1f);
    static readonly Color ActionOff = new Color(0.20f, 0.19f, 0.21f, 1f);

    GameObject panel;
    UpgradesFrameView frame;
    GameObject rowPrefab;
    MetaCatalog catalog;
    bool perksTabShown = true;

    MetaState Meta { get { return MetaState.Current; } }

    public GameObject Build(Transform canvasRoot, UnityAction onBack)
    {
        rowPrefab = Resources.Load<GameObject>("UI/Rows/UpgradeRow");
        catalog = Resources.Load<MetaCatalog>("MetaCatalog");

        Transform panelTransform = MenuUiKit.FindDeep(canvasRoot, "UpgradesPanel");
        panel = panelTransform != null ? panelTransform.gameObject : null;
        if (panel == null)
        {
            Debug.LogError("[UpgradesScreen] No 'UpgradesPanel' under MenuCanvas — author it in Menu.unity.");
            return null;
        }
        frame = panel.GetComponent<UpgradesFrameView>();
        if (frame == null)
        {
            Debug.LogError("[UpgradesScreen] 'UpgradesPanel' has no UpgradesFrameView.");
            return panel;
        }

        Wire(frame.backButton, onBack);
        if (frame.backButton != null) UiIcons.Apply(frame.backButton.gameObject, "ui_back", 6f);
        Wire(frame.perksTab, () => ShowTab(true));
        Wire(frame.skillsTab, () => ShowTab(false));
        ButtonFrame.Apply(frame.perksTab != null ? frame.perksTab.gameObject : null);
        ButtonFrame.Apply(frame.skillsTab != null ? frame.skillsTab.gameObject : null);
        ShowTab(true);
        return panel;
    }

    /// <summary>Redraws the balance, the slots and both lists from MetaState.Current.</summary>
    public void Refresh()
    {
        if (frame == null) return;
        if (frame.coinsLabel != null) frame.coinsLabel.text = "◇ " + Meta.Coins;
        RefreshSlots();
        RefreshPerks();
        RefreshSkills();
    }

    void ShowTab(bool perks)
    {
        perksTabShown = perks;
        if (frame.perksScroll != null) frame.perksScroll.SetActive(perks);
        if (frame.skillsScroll != null) frame.skillsScroll.SetActive(!perks);
        // The slots belong to the perks tab.
        if (frame.slotsRow != null) frame.slotsRow.SetActive(perks);
        Tint(frame.perksTab, perks);
        Tint(frame.skillsTab, !perks);
    }

    static void Tint(Button tab, bool on)
    {
        Image img = tab != null ? tab.GetComponent<Image>() : null;
        if (img != null) img.color = on ? TabOn : TabOff;
    }

    void RefreshSlots()
    {
        if (frame.slots == null) return;
        for (int i = 0; i < frame.slots.Length; i++)
        {
            SlotView slot = frame.slots[i];
            if (slot == null) continue;
            bool open = i < Meta.PerkSlots;
            string id = open && i < Meta.EquippedPerks.Count ? Meta.EquippedPerks[i] : null;
            PerkSO perk = id != null && catalog != null ? catalog.FindPerk(id) : null;

            if (slot.label != null)
                slot.label.text = !open ? "Закрыто" : id == null ? "Пусто" : (perk != null ? perk.DisplayName : id);
            if (slot.icon != null)
            {
                bool hasIcon = perk != null && perk.Icon != null;
                if (hasIcon) slot.icon.sprite = perk.Icon;
                slot.icon.gameObject.SetActive(hasIcon);
            }
            if (slot.button != null)
            {
                // Tapping a worn perk's slot takes it off.
                slot.button.interactable = id != null;
                Wire(slot.button, () => Act(MetaPurchases.UnequipPerk(Meta, id), $"took off perk '{id}'"));
            }
        }
    }

    void RefreshPerks()
    {
        if (frame.perksContent == null) return;
        MenuUiKit.ClearChildren(frame.perksContent);
        if (catalog == null || rowPrefab == null) return;
        foreach (PerkSO perk in catalog.Perks)
        {
            if (perk == null) continue;
            UpgradeRowView row = NewRow(frame.perksContent, "Perk_" + perk.Id);
            if (row == null) return;

            int level = Meta.PerkLevel(perk.Id);
            bool unlocked = MetaPurchases.IsUnlocked(Meta, perk);
            bool bought = Meta.PurchasedPerks.Contains(perk.Id);
            bool worn = Meta.EquippedPerks.Contains(perk.Id);
            bool slotFree = Meta.EquippedPerks.Count < Meta.PerkSlots;
            int price = perk.PriceAt(level);

            string title = perk.DisplayName;
            if (bought && perk.MaxLevel > 1) title += $"  Ур. {level}/{perk.MaxLevel}";
            string sub = perk.Description;
            string label;
            bool interactable;
            UnityAction action;

            if (!unlocked)
            {
                // The perk's description names the achievement that opens it.
                label = "Закрыто"; interactable = false; action = null;
            }
            else if (!bought)
            {
                label = "◇ " + price; interactable = Meta.Coins >= price;
                action = () =>
                {
                    bool ok = MetaPurchases.TryBuyPerk(Meta, perk);
                    if (ok) MetaPurchases.TryEquipPerk(Meta, perk);   // worn at once when a slot is free
                    Act(ok, $"bought perk '{perk.Id}'");
                };
            }
            else if (!worn)
            {
                if (!slotFree) sub += "\nВсе слоты заняты";
                label = "Надеть"; interactable = slotFree;
                action = () => Act(MetaPurchases.TryEquipPerk(Meta, perk), $"equipped perk '{perk.Id}'");
            }
            else if (perk.CanLevelUp(level))
            {
                sub += "\nНадет";
                label = "◇ " + price + " ▲"; interactable = Meta.Coins >= price;
                action = () => Act(MetaPurchases.TryBuyPerk(Meta, perk), $"levelled up perk '{perk.Id}' to {level + 1}");
            }
            else
            {
                sub += "\nНадет";
                label = "Снять"; interactable = true;
                action = () => Act(MetaPurchases.UnequipPerk(Meta, perk.Id), $"took off perk '{perk.Id}'");
            }

            // The placeholder icon shows only when the perk has art.
            if (row.icon != null)
            {
                Image icon = row.icon.GetComponent<Image>();
                if (icon != null && perk.Icon != null) icon.sprite = perk.Icon;
                row.icon.SetActive(perk.Icon != null);
            }
            FillRow(row, title, sub, label, interactable, action, worn);
        }
    }

    void RefreshSkills()
    {
        if (frame.skillsContent == null) return;
        MenuUiKit.ClearChildren(frame.skillsContent);
        if (catalog == null || rowPrefab == null) return;
        foreach (MetaSkillSO skill in catalog.Skills)
        {
            if (skill == null) continue;
            UpgradeRowView row = NewRow(frame.skillsContent, "Skill_" + skill.Id);
            if (row == null) return;

            if (row.icon != null) row.icon.SetActive(false);   // meta skills have no icon art
            int level = Meta.SkillLevel(skill.Id);
            bool maxed = level >= skill.MaxLevel;
            int price = skill.PriceAt(level);
            FillRow(row, $"{skill.DisplayName}  Ур. {level}/{skill.MaxLevel}", skill.Description,
                maxed ? "Макс." : "◇ " + price, !maxed && Meta.Coins >= price,
                () => Act(MetaPurchases.TryBuySkill(Meta, skill), $"bought skill '{skill.Id}' level {level + 1}"),
                level > 0);
        }
    }

    /// <summary>A row from the prefab with its button renamed so a player (or the host's tap) can find it.</summary>
    UpgradeRowView NewRow(RectTransform content, string buttonName)
    {
        GameObject go = Object.Instantiate(rowPrefab, content, false);
        UpgradeRowView row = go.GetComponent<UpgradeRowView>();
        if (row == null)
        {
            Debug.LogError("[UpgradesScreen] UI/Rows/UpgradeRow has no UpgradeRowView.");
            return null;
        }
        if (row.button != null) row.button.gameObject.name = buttonName;
        return row;
    }

    static void FillRow(UpgradeRowView row, string title, string sub, string label, bool interactable,
        UnityAction action, bool highlighted)
    {
        if (row.background != null) row.background.color = highlighted ? MenuUiKit.RowDone : MenuUiKit.RowColor;
        if (row.title != null) row.title.text = title;
        if (row.sub != null) row.sub.text = sub;
        if (row.buttonLabel != null) row.buttonLabel.text = label;
        if (row.buttonBackground != null) row.buttonBackground.color = interactable ? ActionOn : ActionOff;
        if (row.button != null)
        {
            row.button.interactable = interactable;
            if (action != null) Wire(row.button, action);
        }
        // The texts changed, so the row re-measures its height.
        row.RefreshPreferredHeight();
    }

    /// <summary>After a shop action: a change is saved at once; the screen is redrawn either way.</summary>
    void Act(bool changed, string what)
    {
        if (changed)
        {
            Debug.Log($"[UpgradesScreen] {what} (◇ {Meta.Coins} left).");
            SaveSystem.Instance?.WriteSnapshot();
        }
        Refresh();
    }

    static void Wire(Button button, UnityAction action)
    {
        if (button == null) return;
        // Cleared first so a rebuilt row or a repeated Build never stacks handlers.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(AudioManager.UiClick);
        button.onClick.AddListener(action);
    }
}
