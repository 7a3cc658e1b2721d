using UnityEngine;
using TMPro;

public class UserIDShow : MonoBehaviour
{
    public void UpdateUserID(string asd)
    {
        gameObject.GetComponent<TextMeshProUGUI>().text = asd;
    }
}
