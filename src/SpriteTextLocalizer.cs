using UnityEngine;

/// <summary>
/// Puts the translation of Key into the SpriteText on this object whenever Key is set. Without a translation the text
/// stays as it is.
/// </summary>
public class SpriteTextLocalizer : MonoBehaviour
{
	private string key = "";

	public string Key
	{
		get { return key; }
		set
		{
			key = value;
			Localize();
		}
	}

	private void Localize()
	{
		if (string.IsNullOrEmpty(key) || Localization.Translator.Instance == null) {
			return;
		}
		string translated;
		if (Localization.Translator.Instance.TryGetString(key, out translated)) {
			SpriteText text = GetComponent<SpriteText>();
			if (text != null) {
				text.Text = translated;
			}
		}
	}
}
