using UnityEngine;

/// <summary>
/// The player's analytics choice from the consent card (first launch) or Settings, kept in
/// PlayerPrefs: no key = not asked yet, 1 = allowed, 0 = declined.
/// </summary>
public static class UnityAnalyticsConsent
{
    private const string Key = "analytics_consent";

    /// <summary>True once the player has allowed or declined.</summary>
    public static bool HasDecision => PlayerPrefs.HasKey(Key);

    /// <summary>True only when the player allowed it; no decision counts as declined.</summary>
    public static bool IsEnabled => PlayerPrefs.GetInt(Key, 0) == 1;

    public static void SetEnabled(bool enabled)
    {
        PlayerPrefs.SetInt(Key, enabled ? 1 : 0);
        PlayerPrefs.Save();
        Debug.Log($"[Analytics] Consent {(enabled ? "granted" : "declined")}.");
    }

    /// <summary>The game names no policy address, so the tap is only logged.</summary>
    public static void OpenPrivacyPolicy()
    {
        Debug.Log("[Analytics] Privacy policy requested (no policy URL configured).");
    }
}
