/*
 * Shows or hides the object it sits on, and turns an optional button 180 degrees about Z each
 * time, so the button flips with the panel state.
 */
using System;
using UnityEngine;

public class PanelToggler : MonoBehaviour
{
    public GameObject button;

    public void Toggle()
    {
        if (this == null) throw new NullReferenceException("this");
        if (gameObject == null) throw new NullReferenceException(nameof(gameObject));

        gameObject.SetActive(!gameObject.activeSelf);

        if (button != null && button.transform != null)
        {
            var rectTransform = button.transform.GetComponent<RectTransform>();
            if (rectTransform == null) throw new NullReferenceException(nameof(rectTransform));

            // Two toggles bring the button back: 90 becomes 270, then 450, which is the same as
            // 90.
            var rotation = rectTransform.rotation.eulerAngles.z + 180;
            rectTransform.rotation = Quaternion.Euler(0, 0, rotation);
        }
    }
}
