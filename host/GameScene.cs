// The Game scene: the objects that Unity's scene held, made in code, with the references that tie them together and the
// values the code cannot run without. Every other scene field is filled with a blank placeholder (Placeholders.Fill).
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static GameObject Obj(string name, GameObject parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        go.SetActive(active);
        return go;
    }

    static T Add<T>(string name, GameObject parent = null) where T : Component
    {
        return Obj(name, parent).AddComponent<T>();
    }

    /// <summary>A panel: an object with EZ GUI's UIBistateInteractivePanel and, when asked, the panel's own script.</summary>
    static UIBistateInteractivePanel Panel(string name, GameObject parent, params Type[] scripts)
    {
        GameObject go = Obj(name, parent);
        var panel = go.AddComponent<UIBistateInteractivePanel>();
        foreach (Type t in scripts) go.AddComponent(t);
        return panel;
    }

    // The scene's main objects, for the builders of each part (Scene*.cs).
    static GameObject managers, gui, player;
    static GameHud hud;

    public static void Game()
    {
        // Managers. SoundManager comes first: it saves the default volumes before the options panel reads them.
        managers = Obj("Managers");
        Add<SoundManager>("SoundManager", managers);
        Add<AndroidBackButtonSupport>("AndroidBackButtonSupport", managers);
        Add<FetchSettings>("FetchSettings", managers);
        Add<FetchTileWeights>("FetchTileWeights", managers);
        Add<FetchPrices>("FetchPrices", managers);
        Add<VersusStoreManager>("StoreManager", managers);
        Add<InventoryManager>("InventoryManager", managers);
        Add<StoreItemLoader>("StoreItemLoader", managers);
        Add<InAppPurchaseManager>("InAppPurchaseManager", managers);
        Add<PauseHandler>("PauseHandler", managers);
        Add<GemParticleManager>("GemParticleManager", managers);
        Add<AchievementsManager>("AchievementsManager", managers);
        Add<CollectionManager>("CollectionManager", managers);
        Add<TilePoolManager>("TilePoolManager", managers);
        Add<TileGenerator>("TileGenerator", managers);
        Add<OpeningAnimation>("OpeningAnimation", managers);

        // The world: the camera on its arm, the runner, the chaser, and the objects the code finds by name.
        var arm = Add<CameraArm>("CameraArm");
        var mainCamera = Add<Camera>("Main Camera", arm.gameObject);
        mainCamera.tag = "MainCamera";
        arm.myCamera = arm.mainCamTransform = mainCamera.transform;

        player = Obj("Player");
        player.tag = "Player";
        player.AddComponent<BoxCollider>().size = new Vector3(0.8f, 2f, 0.8f);
        player.AddComponent<Rigidbody>().isKinematic = true;
        var playerController = player.AddComponent<PlayerController>();
        player.AddComponent<RingCollect>();
        player.AddComponent<InputHandler>();
        GameObject model = Obj("playerModel", player);
        model.AddComponent<Animation>();
        playerController.playerModel = model.transform;
        var censor = Add<CensorBar>("censorBar", player);
        censor.gameObject.AddComponent<MeshRenderer>();
        playerController.censorBar = censor;

        GameObject chaser = Obj("Chaser");
        chaser.AddComponent<Chaser>();

        var finder = new Dictionary<ObjectFinder.ObjectName, GameObject>();
        foreach (ObjectFinder.ObjectName n in Enum.GetValues(typeof(ObjectFinder.ObjectName)))
            finder[n] = Obj(n.ToString());
        finder[ObjectFinder.ObjectName.HouseAnimation].AddComponent<Animation>();
        finder[ObjectFinder.ObjectName.WindowSmash].AddComponent<SpriteSharesSheet>();
        finder[ObjectFinder.ObjectName.WindowNotSmash].AddComponent<SpriteSharesSheet>();
        foreach (var pair in finder) ObjectFinder.mapping[pair.Key] = pair.Value;

        // The GUI camera with GameHud, its panels and dialogs.
        gui = Obj("GUI Camera");
        gui.AddComponent<Camera>();
        // The game over panel starts before GameHud, which dismisses it when a first start plays at once.
        UIBistateInteractivePanel gameOverPanel = Panel("gameOverPanel", gui, typeof(GameOverScript));
        hud = gui.AddComponent<GameHud>();
        hud.guiCamera = gui.GetComponent<Camera>();
        // The beta expiry check has a dialog of its own: GameHud hides its dialog when it starts.
        Add<TimeBomb>("TimeBomb", managers).dialog = Dialog(gui, "timeBombDialog");
        hud.dialog = Dialog(gui, "dialog");
        Add<VersionNo>("versionText", gui).gameObject.AddComponent<SpriteText>();

        GameObject menu = Obj("mainMenuPanel", gui);
        hud.mainMenuPanel = menu.AddComponent<MainMenuScript>();
        menu.AddComponent<PanelTransitionUtil>();
        hud.mainMenuPlayButton = Add<UIButton>("mainMenuPlayButton", menu);
        hud.mainMenuStatsButton = Add<UIButton>("mainMenuStatsButton", menu);
        hud.mainMenuOptionsButton = Add<UIButton>("mainMenuOptionsButton", menu);
        hud.mainMenuStoreButton = Add<UIButton>("mainMenuStoreButton", menu);
        hud.mainMenuSpinnerButton = Add<UIButton>("mainMenuSpinnerButton", menu);
        hud.mainMenuSpinnerButton.gameObject.AddComponent<ThrobbingIcon>();
        hud.collectionButton = Add<UIButton>("collectionButton", menu);
        hud.achievementsButton = Add<UIButton>("achievementsButton", menu);
        hud.trophyBadge = Badge("trophyBadge", hud.collectionButton);
        hud.achievementBadge = Badge("achievementBadge", hud.achievementsButton);
        hud.storeBadge = Badge("storeBadge", hud.mainMenuStoreButton);
        hud.spinnerBadge = Badge("spinnerBadge", hud.mainMenuSpinnerButton);

        hud.optionsPanel = Panel("optionsPanel", gui, typeof(OptionsPanelScript));
        hud.optionsPanelScript = hud.optionsPanel.GetComponent<OptionsPanelScript>();
        hud.optionsMainMenuButton = Add<UIButton>("optionsMainMenuButton", hud.optionsPanel.gameObject);
        hud.optionsPanelScript.closeButton = hud.optionsMainMenuButton;

        hud.statsPanel = Panel("statsPanel", gui, typeof(StatsScript));
        hud.statsPanel.GetComponent<StatsScript>().statsPanel = hud.statsPanel;
        hud.statsMainMenuButton = Add<UIButton>("statsMainMenuButton", hud.statsPanel.gameObject);

        hud.pausePanel = Panel("pausePanel", gui, typeof(PausePanelScript));
        hud.pauseMainMenuButton = Add<UIButton>("pauseMainMenuButton", hud.pausePanel.gameObject);
        hud.pauseResumeButton = Add<UIButton>("pauseResumeButton", hud.pausePanel.gameObject);
        hud.pauseRetryButton = Add<UIButton>("pauseRetryButton", hud.pausePanel.gameObject);

        hud.gameOverPanel = gameOverPanel;
        hud.gameOverScript = hud.gameOverPanel.GetComponent<GameOverScript>();
        hud.gameOverScript.gameOverPanel = hud.gameOverPanel;
        hud.gameOverScript.ringer = Add<ConsumableRinger>("ringer", hud.gameOverPanel.gameObject);

        hud.resurrectPanel = Panel("resurrectPanel", gui, typeof(ResurrectScript));
        hud.resurrectPanel.GetComponent<ResurrectScript>().myStateInteractivePanel = hud.resurrectPanel;
        hud.chooseMountPanel = Panel("chooseMountPanel", gui, typeof(ChooseMountsPanel));
        hud.fadeToScenePanel = Panel("fadeToScenePanel", gui);

        hud.storePopup = Add<StorePopupManager>("storePopup", gui);
        hud.inAppStorePopup = Add<StorePopupManager>("inAppStorePopup", gui);
        foreach (StorePopupManager store in new[] { hud.storePopup, hud.inAppStorePopup })
        {
            store.inAppStore = hud.inAppStorePopup;
            store.panelParentRoot = Obj("panelParentRoot", store.gameObject);
            store.scrollListObject = Add<StoreAchievementItemList>("itemList", store.panelParentRoot);
        }
        hud.gameOverScript.storePopupManager = hud.storePopup;
        hud.statsPanel.GetComponent<StatsScript>().inAppStore = hud.inAppStorePopup;
        hud.resurrectPanel.GetComponent<ResurrectScript>().inAppStore = hud.inAppStorePopup;

        GameObject won = Obj("collectionWonPanel", gui, false);
        hud.collectionWonPanel = won;
        hud.gameOverScript.collectionWonPanel = won.AddComponent<CollectionWonScript>();
        hud.gameOverScript.collectionWonPanel.loadingImage = Obj("loadingImage", won);
        hud.gameOverScript.collectionWonPanel.loadingImage.AddComponent<MeshRenderer>();
        hud.gameOverScript.captionText = Add<SpriteText>("captionText", won);

        Track();
        Store();
        Meta();
        Social();
        // The fields the scene left empty: what the code sets while it runs, and the gem counter's button (nothing handles its tap).
        Placeholders.Fill("GameHud.startArea", "GameHud.mountSelected", "PlayerController.currMount", "PlayerController.currPowerup",
            "PlayerController.lastTripTile", "TileGenerator.currentTile", "TileGenerator.nextTile", "ConsumableDisplay.bombButton");
    }

    /// <summary>A count badge on a button, its number in a text named after it.</summary>
    static BadgeScript Badge(string name, UIButton button)
    {
        var badge = Add<BadgeScript>(name, button.gameObject);
        badge.countText = Add<SpriteText>(name + "Count", badge.gameObject);
        return badge;
    }

    /// <summary>The generic dialog: a panel with a title, a message and its Yes, No and Ok buttons.</summary>
    static GenericDialog Dialog(GameObject parent, string name)
    {
        GameObject go = Panel(name, parent, typeof(GenericDialog)).gameObject;
        var dialog = go.GetComponent<GenericDialog>();
        dialog.titleText = Add<SpriteText>(name + "Title", go);
        dialog.messageText = Add<SpriteText>(name + "Message", go);
        dialog.yesButton = Add<UIButton>(name + "Yes", go);
        dialog.yesButtonText = Add<SpriteText>(name + "YesText", dialog.yesButton.gameObject);
        dialog.noButton = Add<UIButton>(name + "No", go);
        dialog.noButtonText = Add<SpriteText>(name + "NoText", dialog.noButton.gameObject);
        dialog.okButton = Add<UIButton>(name + "Ok", go);
        dialog.okButtonText = Add<SpriteText>(name + "OkText", dialog.okButton.gameObject);
        return dialog;
    }
}
