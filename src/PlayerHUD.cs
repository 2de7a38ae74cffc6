/*
 * Shows a join code on a TextMeshPro label as "Join Code: " plus the code, or logs a warning when
 * no label is assigned.
 */
using UnityEngine;
using TMPro;
using Unity.Netcode;

public class PlayerHUD : MonoBehaviour
{
    public TMP_Text TMP_Text;

    public void SetText(string text)
    {
        if (TMP_Text != null)
        {
            TMP_Text.text = "Join Code: " + text;
        }
        else
        {
            Debug.LogWarning("TMP_Text is not assigned in PlayerHUD.");
        }
    }
}
