using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

/// <summary>
/// Settings, built in code and shared by the hub and the pause menu: music, sounds, vibration
/// (MetaState, saved with the meta) and analytics (UnityAnalyticsConsent). Each toggle tile
/// "Toggle_&lt;name&gt;" shows ВКЛ/ВЫКЛ in its "State" child, like the Game scene's SettingsStub.
/// </summary>
public class SettingsScreen
{
    // Same tile colours as GameHud's stub toggles: amber when on, grey when off.
    static readonly Color ToggleOn = new Color(0.45f, 0.32f, 0.12f, 0.98f);
    static readonly Color ToggleOff = new Color(0.16f, 0.15f, 0.17f, 0.98f);

    struct Toggle { public Image Tile; public Text State; public Func<bool> Get; }

    GameObject panel;
    readonly List<Toggle> toggles = new List<Toggle>();

    /// <summary>Builds the panel (full-stretch under <paramref name="parent"/>, blocking taps beneath it) and returns it.</summary>
    public GameObject Build(Transform parent, UnityAction onBack)
    {
        panel = MenuUiKit.Panel(parent, "SettingsPanel", new Color(0.025f, 0.020f, 0.035f, 0.98f));
        panel.GetComponent<Image>().raycastTarget = true;
        Transform pt = panel.transform;

        MenuUiKit.Label(pt, "НАСТРОЙКИ", 0f, 700f, 900f, 110f, 64, FontStyle.Bold, MenuUiKit.Title);
        // Named Btn_‹ like the other back buttons, so MenuFlow puts the back icon on it.
        MenuUiKit.Button(pt, "‹", -430f, 850f, 130f, 120f, MenuUiKit.BackBtn, 60, onBack).name = "Btn_‹";

        toggles.Clear();
        AddToggle(pt, "Музыка", 360f, () => MetaState.Current.MusicOn, v => MetaState.Current.MusicOn = v);
        AddToggle(pt, "Звуки", 200f, () => MetaState.Current.SoundsOn, v => MetaState.Current.SoundsOn = v);
        AddToggle(pt, "Вибрация", 40f, () => MetaState.Current.VibrationOn, v => MetaState.Current.VibrationOn = v);
        AddToggle(pt, "Аналитика", -120f, () => UnityAnalyticsConsent.IsEnabled, UnityAnalyticsConsent.SetEnabled);
        MenuUiKit.Label(pt, "Аналитика: длительность забегов, навыки и прогресс, без личных данных", 0f, -230f, 820f, 80f,
            24, FontStyle.Normal, MenuUiKit.Body);

        Refresh();
        return panel;
    }

    /// <summary>Redraws every tile from the stored values.</summary>
    public void Refresh()
    {
        foreach (Toggle t in toggles)
        {
            bool on = t.Get();
            t.Tile.color = on ? ToggleOn : ToggleOff;
            t.State.text = on ? "ВКЛ" : "ВЫКЛ";
        }
    }

    void AddToggle(Transform parent, string caption, float y, Func<bool> get, Action<bool> set)
    {
        GameObject go = MenuUiKit.Button(parent, caption, 0f, y, 800f, 130f, ToggleOff, 40, null);
        go.name = "Toggle_" + caption;
        RectTransform rt = (RectTransform)go.transform;

        Text label = go.GetComponentInChildren<Text>();
        label.alignment = TextAnchor.MiddleLeft;
        label.rectTransform.offsetMin = new Vector2(44f, 0f);

        Text state = MenuUiKit.StretchLabel(rt, "", new Vector2(0.6f, 0f), Vector2.one, 40, FontStyle.Bold, MenuUiKit.Title);
        state.gameObject.name = "State";
        state.alignment = TextAnchor.MiddleRight;
        state.rectTransform.offsetMax = new Vector2(-44f, 0f);

        // The flip reads the stored value at tap time and is saved at once, so it survives a restart.
        go.GetComponent<Button>().onClick.AddListener(() =>
        {
            set(!get());
            SaveSystem.Instance?.WriteSnapshot();
            Refresh();
        });
        toggles.Add(new Toggle { Tile = go.GetComponent<Image>(), State = state, Get = get });
    }
}
