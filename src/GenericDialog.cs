using UnityEngine;

/// <summary>
/// The game's message box: a title, a message and Yes/No buttons, one Ok button, or none (while something loads).
/// Texts may carry EZ GUI colour tags such as [#FFFFFF], which the SpriteText shows as they are. A button closes the
/// dialog first and then calls its delegate, so the delegate may open the next dialog. A new Show replaces what the
/// dialog is showing.
/// </summary>
public class GenericDialog : MonoBehaviour
{
	public delegate void DialogDelegate();

	public static GenericDialog instance;

	public SpriteText titleText;
	public SpriteText messageText;

	public UIButton yesButton;
	public UIButton noButton;
	public UIButton okButton;

	public SpriteText yesButtonText;
	public SpriteText noButtonText;
	public SpriteText okButtonText;

	private DialogDelegate onYes;
	private DialogDelegate onNo;
	private DialogDelegate onOk;
	private bool showing;
	private bool buttonsHooked;

	void Awake()
	{
		instance = this;
		HookButtons();
	}

	void Start()
	{
		// Starts hidden, unless something showed it before its first frame.
		if (!showing) {
			Hide();
		}
	}

	public void ShowYesNo(string title, string message, string yesText, string noText, DialogDelegate onYes, DialogDelegate onNo)
	{
		Show(title, message, true, false);
		SetText(yesButtonText, yesText);
		SetText(noButtonText, noText);
		this.onYes = onYes;
		this.onNo = onNo;
	}

	public void ShowOk(string title, string message, string buttonText, DialogDelegate onOk)
	{
		Show(title, message, false, true);
		SetText(okButtonText, buttonText);
		this.onOk = onOk;
	}

	public void ShowNoButtons(string title, string message)
	{
		Show(title, message, false, false);
	}

	public void Hide()
	{
		showing = false;
		onYes = onNo = onOk = null;
		UIPanelBase panel = GetComponent<UIPanelBase>();
		if (panel != null) {
			panel.Dismiss();
		} else {
			gameObject.SetActive(false);
		}
	}

	private void Show(string title, string message, bool yesNo, bool ok)
	{
		HookButtons();
		onYes = onNo = onOk = null;

		SetText(titleText, title);
		SetText(messageText, message);
		SetButtonShown(yesButton, yesNo);
		SetButtonShown(noButton, yesNo);
		SetButtonShown(okButton, ok);

		showing = true;
		UIPanelBase panel = GetComponent<UIPanelBase>();
		if (panel != null) {
			panel.BringIn();
		} else {
			gameObject.SetActive(true);
		}
	}

	private void HookButtons()
	{
		if (buttonsHooked) {
			return;
		}
		buttonsHooked = true;
		if (yesButton != null) {
			yesButton.AddInputDelegate(YesDelegate);
		}
		if (noButton != null) {
			noButton.AddInputDelegate(NoDelegate);
		}
		if (okButton != null) {
			okButton.AddInputDelegate(OkDelegate);
		}
	}

	private void YesDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			Answer(onYes);
		}
	}

	private void NoDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			Answer(onNo);
		}
	}

	private void OkDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			Answer(onOk);
		}
	}

	private void Answer(DialogDelegate answer)
	{
		if (!showing) {
			return;
		}
		Hide();
		if (answer != null) {
			answer();
		}
	}

	private static void SetText(SpriteText target, string text)
	{
		if (target != null) {
			target.Text = text;
		}
	}

	private static void SetButtonShown(UIButton button, bool shown)
	{
		if (button != null) {
			button.gameObject.SetActive(shown);
		}
	}
}
