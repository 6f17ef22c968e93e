/*
 * Fills the credits text by replacing its BACKERS placeholder with the sorted backer names, then
 * restarts the text's scroller.
 */
using System.Linq;
using TMPro;
using UnityEngine;

public class CreditsScreenController : ModalPanel
{
	public TextAsset creditsFile;
	public TextAsset backerNames;
	public TextMeshProUGUI textMesh;

	public override string ButtonID => null;

	public override void UpdateUI()
	{
		if (textMesh == null)
		{
			throw new System.NullReferenceException(nameof(textMesh));
		}
		if (creditsFile == null)
		{
			throw new System.NullReferenceException(nameof(creditsFile));
		}
		if (backerNames == null)
		{
			throw new System.NullReferenceException(nameof(backerNames));
		}
		var creditsText = creditsFile.text.NN("creditsFile.text");
		// Splits on newlines, sorts, and wraps each name in <nobr> tags so TextMeshPro keeps it on
		// one line. For "Bo\nAl" the pieces are <nobr>Al</nobr> and <nobr>Bo</nobr>, passed to Cat
		// with ", ".
		var names = backerNames.text.NN("backerNames.text").Split('\n').OrderBy(n => n).Select(s => "<nobr>" + s + "</nobr>").Cat(", ");
		creditsText = creditsText.Replace("BACKERS", names);

		textMesh.text = creditsText;

		var creditsAutoScroller = textMesh.GetComponent<CreditsAutoScroller>();
		if (creditsAutoScroller == null)
		{
			throw new System.ArgumentNullException(nameof(creditsAutoScroller));
		}
		// Calling Start directly re-reads the RectTransform and resets y on every panel update.
		creditsAutoScroller.Start();
	}
}
