using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds references only: the list content, the headline value and the BACK button of an authored
/// screen frame (RecordsPanel).
/// </summary>
public class ScreenFrameView : MonoBehaviour
{
    public RectTransform content;
    public Text heroValue;
    public Button backButton;
}
