/*
 * Rotates this UI element's RectTransform around its z axis on every frame.
 */
using UnityEngine;

public class GearRotate : MonoBehaviour
{
    RectTransform trans;

    void Awake()
    {
        trans = GetComponent<RectTransform>();
    }

    // Update is called once per frame
    void Update()
    {
        var rot = trans.localEulerAngles;
        // Scaling by deltaTime gives 40 degrees per second at any frame rate.
        rot.z += 40*Time.deltaTime;
        trans.localEulerAngles = rot;
    }
}
