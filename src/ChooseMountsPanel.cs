using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The mount chooser shown before a run when mounts are owned: a ChooseMountButton per mount (named
/// after its product key, with its name and count), zoomed in in a row. Choosing one goes through
/// GameHud.MountClicked; the no-mount button starts the run without one, and the back button puts the
/// chooser away (bringing the game over back when it came from there).
/// </summary>
public class ChooseMountsPanel : MonoBehaviour
{
	public UIButton noMountButton;
	public UIButton backButton;
	public Transform buttonParent;
	public Vector3 firstButtonPosition = Vector3.zero;
	public float buttonSpacing = 0.45f;
	public Vector3 offscreenOffset = new Vector3(0f, -2f, 0f);
	public float zoomTime = 0.5f;

	private List<ChooseMountButton> buttons = new List<ChooseMountButton>();
	private bool fromGameOver;
	private bool dismissing;

	void Awake()
	{
		if (noMountButton) {
			noMountButton.AddInputDelegate(NoMountDelegate);
		}
		if (backButton) {
			backButton.AddInputDelegate(BackDelegate);
		}
	}

	void OnEnable()
	{
		// The buttons come in from below each time the chooser is brought in.
		for (int i = 0; i < buttons.Count; i++) {
			Vector3 place = RowPosition(i, buttons.Count);
			buttons[i].transform.localPosition = place + offscreenOffset;
			StartCoroutine(buttons[i].ZoomIn(place));
		}
	}

	public void Init(List<MountItem> mounts, bool fromGameOver)
	{
		this.fromGameOver = fromGameOver;
		dismissing = false;
		ClearButtons();
		for (int i = 0; i < mounts.Count; i++) {
			ChooseMountButton button = MakeButton(mounts[i]);
			button.transform.localPosition = RowPosition(i, mounts.Count);
			button.InitWithMount(mounts[i]);
			buttons.Add(button);
		}
	}

	/// <summary>
	/// Zooms the buttons out, puts the chooser away, then calls onDone.
	/// </summary>
	public void DismissButtonsAndPanel(Action onDone)
	{
		if (dismissing) {
			return;
		}
		dismissing = true;
		foreach (ChooseMountButton button in buttons) {
			button.GetComponent<UIButton>().controlIsEnabled = false;
		}
		if (gameObject.activeInHierarchy) {
			StartCoroutine(DismissRoutine(onDone));
		} else {
			FinishDismiss(onDone);
		}
	}

	private IEnumerator DismissRoutine(Action onDone)
	{
		foreach (ChooseMountButton button in buttons) {
			StartCoroutine(button.ZoomIn(button.transform.localPosition + offscreenOffset));
		}
		yield return new WaitForSeconds(zoomTime);
		FinishDismiss(onDone);
	}

	private void FinishDismiss(Action onDone)
	{
		ClearButtons();
		dismissing = false;
		UIBistateInteractivePanel panel = GetComponent<UIBistateInteractivePanel>();
		if (panel) {
			panel.Dismiss();
		} else {
			gameObject.SetActive(false);
		}
		if (onDone != null) {
			onDone();
		}
	}

	void NoMountDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP && !dismissing && !GameHud.GetInstance.mountSelected) {
			GameHud.GetInstance.PlayButtonSound();
			DismissButtonsAndPanel(GameHud.GetInstance.BeginPlaying);
		}
	}

	void BackDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP && !dismissing && !GameHud.GetInstance.mountSelected) {
			GameHud.GetInstance.PlayButtonSound();
			DismissButtonsAndPanel(ReturnToCaller);
		}
	}

	private void ReturnToCaller()
	{
		if (fromGameOver) {
			GameHud.GetInstance.gameOverPanel.BringIn();
		}
	}

	private Vector3 RowPosition(int index, int count)
	{
		return firstButtonPosition + new Vector3((index - (count - 1) * 0.5f) * buttonSpacing, 0f, 0f);
	}

	/// <summary>
	/// A button for the mount: its icon, its count badge and its name.
	/// </summary>
	private ChooseMountButton MakeButton(MountItem mount)
	{
		Transform parent = buttonParent ? buttonParent : transform;

		GameObject go = new GameObject(mount.productKey);
		go.layer = parent.gameObject.layer;
		go.transform.parent = parent;
		go.AddComponent<UIButton>();
		ChooseMountButton button = go.AddComponent<ChooseMountButton>();

		button.buttonIconSprite = Child(go, "icon").AddComponent<SimpleSprite>();

		GameObject badge = Child(go, "badge");
		button.badge = badge.AddComponent<BadgeScript>();
		button.badge.countText = Child(badge, mount.productKey + "Count").AddComponent<SpriteText>();

		Child(go, mount.productKey + "Name").AddComponent<SpriteText>().Text = mount.productName;
		return button;
	}

	private static GameObject Child(GameObject parent, string name)
	{
		GameObject go = new GameObject(name);
		go.layer = parent.layer;
		go.transform.parent = parent.transform;
		go.transform.localPosition = Vector3.zero;
		return go;
	}

	private void ClearButtons()
	{
		foreach (ChooseMountButton button in buttons) {
			if (button) {
				Destroy(button.gameObject);
			}
		}
		buttons.Clear();
	}
}
