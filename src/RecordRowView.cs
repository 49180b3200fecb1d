using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Holds references only: one row of the records list (prefab UI/Rows/RecordRow).
/// </summary>
public class RecordRowView : MonoBehaviour
{
    public Image background;
    public Text rank;
    public Text time;
}
