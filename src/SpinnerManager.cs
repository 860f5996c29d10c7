using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// The spin-to-win slot machine. Spins are the Spins consumable: each spin spends one, draws a prize
/// by weight among the available SpinPrizes, and runs the Reels so that the prize's symbol lines up
/// on its symbolCountRequrement reels (fillers on the others); the reels are let stop left to right,
/// then the prize is awarded and presents itself through PresentPrize. Its reels and prizes are the
/// ones under it, or the machine in Resources (machinePrefab) when it holds none.
/// </summary>
public class SpinnerManager : MonoBehaviour
{
	public GameObject spinnerPanel;
	public GameObject prizePanel;
	public SpriteText spinCountText;
	public SpriteText messageText;
	public SpriteText prizeText;
	public SpriteText prizeCountText;
	public UIButton spinButton;
	public UIButton backButton;
	public UIButton getSpinsButton;
	public List<UIButton> prizeButtons = new List<UIButton>();
	public SpinToWinLights lights;
	public Reel[] reels;
	public List<SpinPrize> prizes = new List<SpinPrize>();
	public AudioClip spinSound;
	public string machinePrefab = "Spinner/SlotMachine";

	/// <summary>
	/// Spins played in all, counted by SpinPrize.Award and kept across starts.
	/// </summary>
	[HideInInspector]
	public int totalSpins;

	/// <summary>
	/// Rings up the consumables won; the spinner's own, which credits the inventory.
	/// </summary>
	[HideInInspector]
	public ConsumableRinger ringer;

	private const string TOTAL_SPINS_KEY = "SpinnerManager.totalSpins";

	private static SpinnerManager instance;
	public static SpinnerManager GetInstance {
		get { return instance; }
	}

	private Action spinEarnedDelegate;
	private int spinCount;
	private bool isActive;
	private bool spinning;
	private AndroidBackButtonSupport.BackButtonDelegate previousBackHandler;

	void Awake()
	{
		if (instance != null && instance != this) {
			Destroy(gameObject);
			return;
		}
		instance = this;

		// Kept under its own key; a save without it starts from the total banked at the last game over.
		totalSpins = KeychainPrefs.GetInt(TOTAL_SPINS_KEY, KeychainPrefs.GetInt("totalSpins"));

		if (!ringer) {
			ringer = gameObject.AddComponent<ConsumableRinger>();
			ringer.countText = prizeCountText;
		}
		ringer.creditsInventory = true;

		LoadMachine();

		if (spinButton) {
			spinButton.AddInputDelegate(SpinButtonDelegate);
		}
		if (backButton) {
			backButton.AddInputDelegate(BackButtonDelegate);
		}
		if (getSpinsButton) {
			getSpinsButton.AddInputDelegate(GetSpinsButtonDelegate);
		}

		if (prizePanel) {
			ShowPanel(prizePanel, false);
		}
		if (spinnerPanel) {
			ShowPanel(spinnerPanel, false);
		}
	}

	void Start()
	{
		if (InventoryManager.instance != null) {
			InventoryManager.instance.AddConsumableChangeDelegate(OnConsumablesChanged);
		}
		CalculateConsumables();
	}

	/// <summary>
	/// The reels and prizes under this object or its spinner panel; when there are no reels the
	/// machine from Resources is put on the spinner panel.
	/// </summary>
	private void LoadMachine()
	{
		if (reels == null || reels.Length == 0) {
			reels = FindInSpinner<Reel>();
		}
		if (reels.Length == 0 && !string.IsNullOrEmpty(machinePrefab)) {
			GameObject prefab = Resources.Load(machinePrefab, typeof(GameObject)) as GameObject;
			if (prefab != null) {
				GameObject machine = (GameObject)Instantiate(prefab);
				machine.name = prefab.name;
				machine.transform.parent = spinnerPanel ? spinnerPanel.transform : transform;
				machine.transform.localPosition = Vector3.zero;
				reels = machine.GetComponentsInChildren<Reel>(true);
				if (prizes.Count == 0) {
					prizes.AddRange(machine.GetComponentsInChildren<SpinPrize>(true));
				}
			} else {
				UtilScript.LogError("SpinnerManager: no reels and no machine at Resources/" + machinePrefab);
			}
		}
		if (prizes.Count == 0) {
			prizes.AddRange(FindInSpinner<SpinPrize>());
		}
		prizes.Sort();
	}

	private T[] FindInSpinner<T>()
	{
		List<T> found = new List<T>(GetComponentsInChildren<T>(true));
		if (spinnerPanel && !spinnerPanel.transform.IsChildOf(transform)) {
			found.AddRange(spinnerPanel.GetComponentsInChildren<T>(true));
		}
		return found.ToArray();
	}

	// ----- Showing the spinner

	/// <summary>
	/// Shows the spinner, which has the back button until it closes; with spinNow a spin starts at once.
	/// </summary>
	public void Activate(bool spinNow)
	{
		if (!isActive) {
			previousBackHandler = AndroidBackButtonSupport.BackButtonPressed;
		}
		AndroidBackButtonSupport.BackButtonPressed = Back;
		isActive = true;
		if (spinnerPanel) {
			ShowPanel(spinnerPanel, true);
		}
		HidePrize();
		if (lights && lights.gameObject.activeInHierarchy) {
			lights.Reset();
			lights.StartCoroutine("Title");
			lights.StartCoroutine("Lights");
		}

		CalculateConsumables();
		ShowSpinState();

		if (spinNow) {
			Spin();
		}
	}

	public void Deactivate()
	{
		StopCoroutine("SpinRoutine");
		spinning = false;
		if (isActive) {
			AndroidBackButtonSupport.BackButtonPressed = previousBackHandler;
		}
		isActive = false;

		if (lights) {
			lights.Reset();
		}
		HidePrize();
		if (spinnerPanel) {
			ShowPanel(spinnerPanel, false);
		}

		if (SoundManager.GetInstance != null) {
			SoundManager.GetInstance.UnmuteGameSound();
		}
		if (GameHud.GetInstance != null) {
			GameHud.GetInstance.UpdateBadgeCounts();
		}
	}

	/// <summary>
	/// Back out one step: from a presented prize to the machine, from the machine to the menu. Ignored
	/// while the reels turn.
	/// </summary>
	public void Back()
	{
		if (!isActive || spinning) {
			return;
		}
		if (prizePanel && prizePanel.activeSelf) {
			HidePrize();
			ShowSpinState();
			return;
		}
		Deactivate();
	}

	void SpinButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			Spin();
		}
	}

	void BackButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP) {
			Back();
		}
	}

	/// <summary>
	/// Out of spins, more are sold in the in-app store's spins section.
	/// </summary>
	void GetSpinsButtonDelegate(ref POINTER_INFO pointer)
	{
		if (pointer.evt == POINTER_INFO.INPUT_EVENT.TAP && isActive && !spinning) {
			Deactivate();
			if (GameHud.GetInstance != null && GameHud.GetInstance.inAppStorePopup != null) {
				GameHud.GetInstance.inAppStorePopup.Activate("Spinner", StoreManager.CategoryType.InAppSpins, "Get More Spins");
			}
		}
	}

	private void ShowSpinState()
	{
		bool hasSpins = spinCount > 0;
		if (messageText) {
			messageText.Text = hasSpins ? "Tap SPIN to play!" : "You are out of spins! Get more in the store, or find free spins on your runs.";
		}
		if (spinButton) {
			spinButton.controlIsEnabled = hasSpins && !spinning;
		}
		if (getSpinsButton) {
			getSpinsButton.gameObject.SetActive(!hasSpins);
		}
	}

	// ----- Spinning

	public void Spin()
	{
		if (!isActive || spinning || (prizePanel && prizePanel.activeSelf)) {
			return;
		}
		CalculateConsumables();
		if (spinCount <= 0) {
			ShowSpinState();
			return;
		}
		SpinPrize prize = DrawPrize();
		if (prize == null) {
			if (messageText) {
				messageText.Text = "No prizes to win right now.";
			}
			return;
		}
		StartCoroutine("SpinRoutine", prize);
	}

	private IEnumerator SpinRoutine(SpinPrize prize)
	{
		spinning = true;

		InventoryManager.instance.AddItemCount(InventoryManager.ComsumableType.Spins, -1, InventoryManager.TransactionType.Spent);
		CalculateConsumables();
		ShowSpinState();
		if (messageText) {
			messageText.Text = "Spinning...";
		}
		if (spinSound != null && SoundManager.GetInstance != null) {
			SoundManager.GetInstance.PlaySoundNoSource(spinSound, SoundManager.GetInstance.GetGuiSoundVol(), SoundManager.SoundType.GUISounds);
		}

		string symbol = prize.reelSymbol.name;
		List<Reel> turning = new List<Reel>();
		for (int i = 0; i < reels.Length; i++) {
			Reel reel = reels[i];
			// A reel that has not started yet has no symbols to stop on.
			if (reel.symbols.Count == 0 || !reel.gameObject.activeInHierarchy) {
				continue;
			}
			bool showsPrize = i < prize.symbolCountRequrement || !reel.symbols.Exists(s => s.isFiller);
			reel.bCanFinish = false;
			reel.startSpin(Time.fixedTime, new ReelOutcome(showsPrize ? symbol : reel.RandomFiller(symbol)));
			turning.Add(reel);
		}

		// Each reel may stop once the one on its left has.
		foreach (Reel reel in turning) {
			reel.bCanFinish = true;
			while (reel.state != ReelState.FINISHED) {
				yield return null;
			}
		}

		spinning = false;
		// The line the reels stopped on, shown until the prize is taken.
		if (messageText) {
			messageText.Text = PayLine();
		}
		if (lights && lights.gameObject.activeInHierarchy) {
			lights.StartCoroutine(lights.AwardPrize());
		}
		prize.Award();
		KeychainPrefs.SetInt(TOTAL_SPINS_KEY, totalSpins);
		KeychainPrefs.Save();
		CalculateConsumables();
		if (!(prizePanel && prizePanel.activeSelf)) {
			ShowSpinState();
		}
	}

	/// <summary>
	/// The symbols the reels show on the middle line, left to right.
	/// </summary>
	private string PayLine()
	{
		List<string> line = new List<string>();
		foreach (Reel reel in reels) {
			ReelSymbol middle = null;
			foreach (ReelSymbol s in reel.symbols) {
				if (middle == null || Mathf.Abs(s.transform.localPosition.y) < Mathf.Abs(middle.transform.localPosition.y)) {
					middle = s;
				}
			}
			if (middle != null) {
				line.Add(middle.name);
			}
		}
		return string.Join(" | ", line.ToArray());
	}

	/// <summary>
	/// A prize drawn by weight among those available, or null when none is.
	/// </summary>
	private SpinPrize DrawPrize()
	{
		List<SpinPrize> candidates = new List<SpinPrize>();
		int totalWeight = 0;
		foreach (SpinPrize prize in prizes) {
			if (prize == null || prize.reelSymbol == null || prize.weight <= 0) {
				continue;
			}
			// A trial prize names the item it lends; without one it cannot be given.
			SpinPrizeTrial trial = prize as SpinPrizeTrial;
			if (trial != null && !(trial is SpinPrizeGemMultiplier) && trial.storeItem == null) {
				continue;
			}
			if (prize.Unavailable()) {
				continue;
			}
			candidates.Add(prize);
			totalWeight += prize.weight;
		}
		if (candidates.Count == 0) {
			return null;
		}
		int pick = UnityEngine.Random.Range(0, totalWeight);
		foreach (SpinPrize prize in candidates) {
			pick -= prize.weight;
			if (pick < 0) {
				return prize;
			}
		}
		return candidates[candidates.Count - 1];
	}

	// ----- Prizes

	/// <summary>
	/// Shows the prize's description with the button named buttonName; pressing it calls methodName on
	/// target.
	/// </summary>
	public void PresentPrize(string description, string buttonName, MonoBehaviour target, string methodName, SpinPrize prize)
	{
		if (prizePanel) {
			ShowPanel(prizePanel, true);
		}
		if (prizeText) {
			prizeText.Text = description;
		}
		// Filled by the ringer when the prize is a count rung up.
		if (prizeCountText) {
			prizeCountText.Text = "";
		}

		UIButton button = PrizeButton(buttonName);
		foreach (UIButton b in prizeButtons) {
			if (b) {
				b.gameObject.SetActive(b == button);
			}
		}
		button.scriptWithMethodToInvoke = target;
		button.methodToInvoke = methodName;
		button.whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
		button.controlIsEnabled = true;
	}

	/// <summary>
	/// The prize panel's button of that name, made on the panel when it has none.
	/// </summary>
	private UIButton PrizeButton(string buttonName)
	{
		foreach (UIButton b in prizeButtons) {
			if (b && b.name == buttonName) {
				return b;
			}
		}
		GameObject go = new GameObject(buttonName);
		go.layer = prizePanel ? prizePanel.layer : gameObject.layer;
		go.transform.parent = prizePanel ? prizePanel.transform : transform;
		go.transform.localPosition = Vector3.zero;
		UIButton made = go.AddComponent<UIButton>();
		prizeButtons.Add(made);
		return made;
	}

	/// <summary>
	/// Brings an EZ GUI panel in or dismisses it; a plain object is switched on or off.
	/// </summary>
	private static void ShowPanel(GameObject panel, bool show)
	{
		UIPanelBase ezPanel = panel.GetComponent<UIPanelBase>();
		if (ezPanel == null) {
			panel.SetActive(show);
		} else if (show) {
			ezPanel.BringIn();
		} else {
			ezPanel.Dismiss();
		}
	}

	private void HidePrize()
	{
		if (prizePanel) {
			ShowPanel(prizePanel, false);
		}
	}

	// ----- Counts

	public void CalculateConsumables()
	{
		spinCount = InventoryManager.instance != null ? InventoryManager.instance.GetItemCount(InventoryManager.ComsumableType.Spins) : 0;
		if (spinCountText) {
			spinCountText.Text = spinCount.ToString();
		}
	}

	public int GetSpinCount()
	{
		return spinCount;
	}

	public bool HasFreeSpins()
	{
		return spinCount > 0;
	}

	/// <summary>
	/// del is called each time the spin count rises: a free spin picked up, won or bought.
	/// </summary>
	public void SetSpinEarnedDelegate(Action del)
	{
		spinEarnedDelegate = del;
	}

	private void OnConsumablesChanged()
	{
		int before = spinCount;
		CalculateConsumables();
		if (isActive && !spinning && !(prizePanel && prizePanel.activeSelf)) {
			ShowSpinState();
		}
		if (spinCount > before && spinEarnedDelegate != null) {
			spinEarnedDelegate();
		} else if (spinCount != before && GameHud.GetInstance != null) {
			GameHud.GetInstance.UpdateBadgeCounts();
		}
	}

	/// <summary>
	/// The time from the time server (setting GAME_TIME_SERVER, host:port): one NTP request over UDP, and
	/// the answer's transmit time as UTC. With no server set, or no answer within 2 s, this is
	/// DateTime.MinValue, on which the daily totals are left alone.
	/// </summary>
	public DateTime GetNtpTime()
	{
		string server = Environment.GetEnvironmentVariable("GAME_TIME_SERVER");
		if (string.IsNullOrEmpty(server)) {
			return DateTime.MinValue;
		}
		try {
			using (var udp = new System.Net.Sockets.UdpClient()) {
				udp.Client.ReceiveTimeout = 2000;
				byte[] request = new byte[48];
				request[0] = 0x1B; // no leap warning, NTP version 3, client mode
				string[] hostPort = server.Split(':');
				udp.Send(request, request.Length, hostPort[0], int.Parse(hostPort[1]));
				var from = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
				byte[] answer = udp.Receive(ref from);
				// The transmit timestamp: seconds since 1900 and a binary fraction, both big-endian.
				uint seconds = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(answer.AsSpan(40));
				uint fraction = System.Buffers.Binary.BinaryPrimitives.ReadUInt32BigEndian(answer.AsSpan(44));
				return new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds + fraction / 4294967296.0);
			}
		} catch (System.Net.Sockets.SocketException) {
			return DateTime.MinValue;
		}
	}
}
