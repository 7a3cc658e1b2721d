/*
 * Writes the given user id into the TextMeshPro text on this same GameObject.
 */
using UnityEngine;
using TMPro;

public class UserIDShow : MonoBehaviour
{
    public void UpdateUserID(string userID)
    {
        gameObject.GetComponent<TextMeshProUGUI>().text = userID;
    }
}
