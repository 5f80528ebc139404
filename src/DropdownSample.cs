using UnityEngine;
using TMPro;
/// <summary>
/// Script for the UI Scene that can have the selected values of dropdowns retrieved and set.
/// </summary>
public class DropdownSample:MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI text;

    [SerializeField]
    private TMP_Dropdown dropdownWithoutPlaceholder;

    [SerializeField]
    private TMP_Dropdown dropdownWithPlaceholder;

    public void OnButtonClick()
    {
        // Only the placeholder dropdown is checked, with -1 treated as no choice. The other
        // dropdown's index is always shown.
        text.text = (dropdownWithPlaceholder.value > -1) ? "Selected values:\n" + dropdownWithoutPlaceholder.value + 
            " - " + dropdownWithPlaceholder.value : "Error: Please make a selection";
    }
}
