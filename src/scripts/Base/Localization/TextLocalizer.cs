using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// Component which applies game language settings to text objects.
/// As of now, additional localization which is not used in normal game strings
/// is not supported.
public class TextLocalizer : MonoBehaviour
{
    /// The translation key for the supported text component.
    public string key;
    
    [Inject] [NotNull] private Localization localization;

    /// Apply translation string text game object is enabled.
    /// Happens once when the game is started and again whenever the
    /// language setting is toggled.
    public void OnEnable()
    {
        if (this == null || gameObject == null || localization == null) return;

        var mtpro = gameObject.GetComponent<TMPro.TextMeshProUGUI>();
        if (mtpro != null)
        {
            mtpro.text = localization.Get(key);
            return;
        }

        var uitext = GetComponent<Text>();
        if (uitext != null)
        {
            uitext.text = localization.Get(key);
            return;
        }
        Debug.LogError("No text for " + gameObject.name);
    }
}
