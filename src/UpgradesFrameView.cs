/*
 * Holds scene references for an upgrades screen: back button, coin label, perk and skill tabs with
 * their scroll areas and content, and slots.
 */
using UnityEngine;
using UnityEngine.UI;

public class UpgradesFrameView : MonoBehaviour
{
    public Button backButton;
    public Text coinsLabel;
    public Button perksTab;
    public Button skillsTab;
    public GameObject perksScroll;
    public GameObject skillsScroll;
    public RectTransform perksContent;
    public RectTransform skillsContent;
    public GameObject slotsRow;
    public SlotView[] slots;
}
