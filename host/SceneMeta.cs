// The Game scene, power-ups, mounts, resurrect, gem regeneration, achievements, collections and the spinner: see GameScene.cs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static void Meta()
    {
        // The pickups (PowerupManager makes them from Resources/Powerups) and the gem regeneration clock.
        Add<PowerupManager>("PowerupManager", managers);
        Add<ConsumableRecharge>("ConsumableRecharge", managers);

        ChooseMount();
        ResurrectPanel();
        GemDestination();
        Achievements();
        Collection();
        Spinner();
        GemCounter();
    }

    /// <summary>The gem counter (ConsumableDisplay), on screen in the menus and in a run, so the regeneration countdown goes on
    /// while playing: the gem count and the time to the next regenerated gem. No button: nothing in the game handles its tap
    /// (tapDelegate).</summary>
    static void GemCounter()
    {
        var display = Add<ConsumableDisplay>("gemCounter", gui);
        display.bombCountText = Add<SpriteText>("gemCounterText", display.gameObject);
        display.bombRegenCountdownText = Add<SpriteText>("gemRegenCountdownText", display.gameObject);
    }

    /// <summary>The mount chooser shown by Play when mounts are owned: its row of mount buttons (made by ChooseMountsPanel),
    /// the button that plays without a mount and the back button.</summary>
    static void ChooseMount()
    {
        var chooser = hud.chooseMountPanel.GetComponent<ChooseMountsPanel>();
        GameObject panel = chooser.gameObject;
        chooser.buttonParent = Obj("mountButtons", panel).transform;
        chooser.noMountButton = Add<UIButton>("noMountButton", panel);
        chooser.backButton = Add<UIButton>("chooseMountBackButton", panel);
    }

    /// <summary>The resurrect panel's insides: the prompt, the run's score, the gem count, the cost, the option groups (a stored
    /// resurrect, a rewarded video, neither), and the resurrect, video, no-thanks and more-bucks buttons.</summary>
    static void ResurrectPanel()
    {
        GameObject panel = hud.resurrectPanel.gameObject;
        var rez = panel.GetComponent<ResurrectScript>();
        rez.gameHud = hud;
        rez.resurrectText = Add<SpriteText>("resurrectText", panel);
        rez.scoreText = Add<SpriteText>("resurrectScoreText", panel);
        rez.distanceText = Add<SpriteText>("resurrectDistanceText", panel);
        rez.ringInventoryText = Add<SpriteText>("resurrectGemCount", panel);
        rez.resurrectButton = Add<UIButton>("resurrectButton", panel);
        rez.resurrectCostBG = Obj("resurrectCostBG", rez.resurrectButton.gameObject);
        rez.resurrectCurrencyIcon = Obj("resurrectCurrencyIcon", rez.resurrectButton.gameObject);
        rez.resurrectCost = Add<SpriteText>("resurrectCost", rez.resurrectButton.gameObject);
        rez.hasResurrectsGroup = Obj("hasResurrectsGroup", panel);
        rez.noVideoGroup = Obj("noVideoGroup", panel);
        rez.resurrectCost2 = Add<SpriteText>("resurrectCost2", rez.noVideoGroup);
        rez.videoAvailGroup = Obj("videoAvailGroup", panel);
        var video = Add<UIButton>("resurrectVideoButton", rez.videoAvailGroup);
        video.scriptWithMethodToInvoke = rez;
        video.methodToInvoke = "VideoButtonClicked";
        rez.noThanksButton = Add<UIButton>("noThanksButton", panel);
        rez.moreGemsButton = Add<UIButton>("resurrectMoreBucksButton", panel);
    }

    /// <summary>The gems' destination (ObjectFinder's RingDestination): the gem counter's place in view, high in front of the
    /// camera, where collected gems fly. It is the vacuum's suction point (VacuumCollector: a gem pulled in reaches it and
    /// goes on to the count) and the counter's collector (RingCollector: a gem reaching it has arrived); a kinematic body
    /// gives its trigger box the gems' touches.</summary>
    static void GemDestination()
    {
        GameObject dest = ObjectFinder.mapping[ObjectFinder.ObjectName.RingDestination];
        dest.transform.SetParent(GameObject.Find("Main Camera").transform, false);
        dest.transform.localPosition = new Vector3(0f, 2.5f, 1f);
        var box = dest.AddComponent<BoxCollider>();
        box.isTrigger = true;
        box.size = new Vector3(2f, 2f, 2f);
        dest.AddComponent<Rigidbody>().isKinematic = true;
        dest.AddComponent<VacuumCollector>();
        dest.AddComponent<RingCollector>();
    }

    /// <summary>A row template for a list: kept inactive in an inactive holder, so only its copies show.</summary>
    static UIListItemContainer RowTemplate(string name, GameObject parent)
    {
        GameObject holder = Obj(name + "Template", parent, false);
        return Add<UIListItemContainer>(name, holder);
    }

    /// <summary>The reward button of an achievement row: an ItemButton template showing the reward's name; the store's
    /// details (price, state, count, description) are kept on a hidden part of it.</summary>
    static ItemButton RewardButtonTemplate(GameObject parent)
    {
        GameObject holder = Obj("rewardButtonTemplate", parent, false);
        var button = Add<ItemButton>("rewardButton", holder);
        button.nameTextOverlay = Add<SpriteText>("rewardText", button.gameObject);
        GameObject details = Obj("storeDetails", button.gameObject, false);
        button.inventoryText = Add<SpriteText>("inventoryText", details);
        button.descTextOverlay = Add<SpriteText>("descTextOverlay", details);
        button.starterBundleTextOverlay = Add<SpriteText>("starterBundleTextOverlay", details);
        button.stateTextOverlay = Add<SpriteText>("stateTextOverlay", details);
        button.defaultOverlay = Add<SpriteText>("defaultOverlay", details);
        button.priceText = Add<SpriteText>("priceText", details);
        button.saleTextOverlay = Add<SpriteText>("saleTextOverlay", details);
        return button;
    }

    /// <summary>The achievements screen (menu button and game over): its panel, title, gem count, back button and list.</summary>
    static void Achievements()
    {
        AchievementsManager manager = managers.GetComponentInChildren<AchievementsManager>();
        GameObject go = manager.gameObject;
        go.AddComponent<PanelTransitionUtil>();
        GameObject panel = manager.panelParent = Obj("achievementsPanel", go);
        manager.darkBg = Obj("darkBg", panel);
        manager.titleText = Add<SpriteText>("achievementsTitleText", panel);
        manager.gemCount = Add<SpriteText>("achievementsGemCount", panel);
        manager.moreGemsButton = Add<UIButton>("achievementsMoreGemsButton", panel);
        manager.gameCenterButton = Add<UIButton>("gameCenterButton", panel);
        manager.gameCircleButton = Add<UIButton>("gameCircleButton", panel);
        manager.backButton = Add<UIButton>("achievementsBackButton", panel);
        hud.achievementsBackText = Add<SpriteText>("achievementsBackText", manager.backButton.gameObject);
        hud.achievementsBackText.Text = "BACK";
        manager.dialog = hud.dialog;
        manager.clippingCamera = Obj("achievementsClippingCamera", panel);
        manager.clippingCamera.AddComponent<Camera>();

        var list = Add<AchievementItemList>("achievementItemList", panel);
        manager.scrollListObject = list;
        list.clippingCamera = manager.clippingCamera;
        list.list = Add<UIScrollList>("achievementScrollList", list.gameObject);
        list.list.itemSpacing = 0.09f;
        list.list.slider = Add<UISlider>("achievementSlider", list.gameObject);
        list.listItemObj = RowTemplate("achievementRow", list.gameObject);
        // A row is laid out in pixels (its reward button sits at -37, -14 in it): a hundredth of a unit each.
        list.listItemObj.transform.localScale = Vector3.one * 0.01f;
        var row = list.listItemObj.gameObject.AddComponent<AchievementListItem>();
        row.nameText = Add<SpriteText>("achievementName", row.gameObject);
        row.descriptionText = Add<SpriteText>("achievementDesc", row.gameObject);
        row.progressText = Add<SpriteText>("achievementProgress", row.gameObject);
        row.progressBar = Add<UIProgressBar>("achievementProgressBar", row.gameObject);
        row.completedIcon = Obj("completedIcon", row.gameObject);
        row.newIcon = Obj("newIcon", row.gameObject);
        list.itemButtonPrefab = RewardButtonTemplate(list.gameObject);

        // The next achievement to go for, on the pause panel.
        hud.nextAchievementTitle = Add<SpriteText>("nextAchievementTitle", hud.pausePanel.gameObject);
        hud.nextAchievementDesc = Add<SpriteText>("nextAchievementDesc", hud.pausePanel.gameObject);
    }

    /// <summary>The collection gallery: its panel, gem count, back and scroll buttons and its list of photos.</summary>
    static void Collection()
    {
        CollectionManager manager = managers.GetComponentInChildren<CollectionManager>();
        GameObject panel = manager.panelParent = Obj("collectionPanel", manager.gameObject);
        manager.backButton = Add<UIButton>("collectionBackButton", panel);
        manager.leftButton = Add<UIButton>("collectionLeftButton", panel);
        manager.rightButton = Add<UIButton>("collectionRightButton", panel);
        manager.gemsCountText = Add<SpriteText>("collectionGemsCount", panel);
        manager.dialog = hud.dialog;
        manager.clippingCamera = Obj("collectionClippingCamera", panel);
        manager.clippingCamera.AddComponent<Camera>();

        var list = Add<CollectionItemList>("collectionItemList", panel);
        manager.scrollListObject = list;
        list.clippingCamera = manager.clippingCamera;
        list.list = Add<UIScrollList>("collectionScrollList", list.gameObject);
        list.list.orientation = UIScrollList.ORIENTATION.HORIZONTAL;
        list.list.itemSpacing = 0.15f;
        list.listItemObj = RowTemplate("collectionPhoto", list.gameObject);
        var photo = list.listItemObj.gameObject.AddComponent<CollectionListItem>();
        photo.photoRenderer = Obj("photo", photo.gameObject).AddComponent<MeshRenderer>();
        photo.captionText = Add<SpriteText>("photoCaption", photo.gameObject);
        photo.lockedIcon = Obj("lockedIcon", photo.gameObject);
        photo.newIcon = Obj("newIcon", photo.gameObject);
        list.itemButtonPrefab = RewardButtonTemplate(list.gameObject);

        // The game over's store button has its own badge (the scene filler would lend it the menu's trophy badge).
        GameOverScript gameOver = hud.gameOverScript;
        if (gameOver.storeButton == null) gameOver.storeButton = Add<UIButton>("gameOverStoreButton", hud.gameOverPanel.gameObject);
        gameOver.storeBadge = Badge("gameOverStoreBadge", gameOver.storeButton);

        // The game over's "now unlocked" header (an achievement's reward) throbs when it shows, and when the photo panel closes.
        if (gameOver.nowUnlockedHeaderText == null) gameOver.nowUnlockedHeaderText = Add<SpriteText>("nowUnlockedHeaderText", hud.gameOverPanel.gameObject);
        if (gameOver.nowUnlockedHeaderText.GetComponent<ThrobbingIcon>() == null) gameOver.nowUnlockedHeaderText.gameObject.AddComponent<ThrobbingIcon>();

        // The "collection won" panel at game over: its close button hands back to the game over.
        var won = hud.gameOverScript.collectionWonPanel;
        won.gameObject.AddComponent<UIBistateInteractivePanel>();
        won.closeButton = Add<UIButton>("collectionWonCloseButton", won.gameObject);
    }

    /// <summary>The spinner: its panel with the spin count, message, spin, back and get-spins buttons and lights, and the prize
    /// panel with its text, the count rung up and its two buttons. The machine (reels and prizes) comes from Resources.</summary>
    static void Spinner()
    {
        GameObject go = Obj("SpinnerManager", gui);
        var spinner = go.AddComponent<SpinnerManager>();
        hud.spinnerManager = spinner;
        GameObject panel = spinner.spinnerPanel = Panel("spinnerPanel", go).gameObject;
        spinner.spinCountText = Add<SpriteText>("spinCountText", panel);
        spinner.messageText = Add<SpriteText>("spinnerMessageText", panel);
        spinner.spinButton = Add<UIButton>("spinButton", panel);
        spinner.backButton = Add<UIButton>("spinnerBackButton", panel);
        spinner.getSpinsButton = Add<UIButton>("getSpinsButton", panel);
        spinner.lights = Add<SpinToWinLights>("spinToWinLights", panel);
        GameObject prize = spinner.prizePanel = Panel("prizePanel", panel).gameObject;
        spinner.prizeText = Add<SpriteText>("prizeText", prize);
        spinner.prizeCountText = Add<SpriteText>("prizeCountText", prize);
        spinner.prizeButtons = new List<UIButton> { Add<UIButton>("ok", prize), Add<UIButton>("streak_now", prize) };
    }
}
