/*
 * Draws a floating text label above this object's world position with immediate-mode GUI, rising
 * by velocity units per second and fading until its alpha reaches zero. Init sets the color, the
 * text and a random sideways offset. Update moves and fades the label. OnGUI projects the raised
 * position to the screen each GUI pass and draws it with a copy of the UIRepo damage style.
 */
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public class DamagePopup : MonoBehaviour
{

    public float fadetime = 3f;
    public float height = 1.5f;
    public float velocity = 0.2f;

    public float dx;

    public string text;
    public Color color;

    [CanBeNull]
    [InjectOptional]
    private UIRepo uiRepo;

    public void Init(Color _color, [NotNull] string _damage)
    {
        // Sideways jitter in screen pixels from a Gaussian with mean 0 and standard deviation 20,
        // added to the label's x position.
        dx = (float)new UnityEngine.Random().NextGaussian(mean: 0, sd: 20);
        color = _color;
        text = _damage ?? throw new System.ArgumentNullException(nameof(_damage));
        // Strips soft hyphen characters before display.
        text = text.Replace("\u00AD", ""); //el carácter en medio tiene que ser = '\xad'
    }

    void Update()
    {

        height += Time.deltaTime * velocity;
        // Alpha drops by 1/fadetime per second, so a color passed with alpha 1 vanishes after
        // fadetime seconds, 3 by default.
        color.a -= Time.deltaTime / fadetime;
        if (color.a <= 0)
        {
            // Destroy(this) removes only this component; the GameObject remains.
            Destroy(this);
        }
    }

    void OnGUI()
    {
        if (this == null) throw new System.NullReferenceException("this");
        if (transform == null) throw new System.NullReferenceException(nameof(transform));
        if (Camera.main != null && uiRepo != null)
        {
            var worldpos = Camera.main.WorldToScreenPoint(transform.position + Vector3.up * height);

            // The box is sized from screen width: at 1920 pixels it is 120 wide and 40 high,
            // centered on the projected point plus dx.
            float screenheight = Screen.width / 16f;
            GUIStyle style = new GUIStyle(uiRepo.StyleDamagePopup);
            style.fontSize = 30;
            if ((object)style.normal != null) style.normal.textColor = color; //unity gui pro workaround

            // Screen y is flipped because WorldToScreenPoint counts from the bottom while GUI
            // rectangles count from the top.
            GUI.Label(position: new Rect(worldpos.x - screenheight / 2f + dx, y: Screen.height - worldpos.y - screenheight / 6f, width: screenheight, height: screenheight / 3f), text, style);


        }

    }



}
