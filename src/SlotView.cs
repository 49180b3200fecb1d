using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds references only: one perk slot of the upgrades screen (tap to take the perk off).
/// </summary>
public class SlotView : MonoBehaviour
{
    public Button button;
    public Image icon;
    public Text label;
}
