// The Game scene, social, leaderboards, ads, truck ads and the offerwall: see GameScene.cs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static void Social()
    {
        // The offerwall: the manager keeps its providers under it (Tapjoy on iOS); Vungle's video handler stands beside it.
        var offerwall = Add<OfferwallManager>("OfferwallManager", managers);
        Add<TapjoyOfferwallIOS>("TapjoyOfferwallIOS", offerwall.gameObject);
        Add<VungleVideoHandler>("VungleVideoHandler", managers);
        Add<TruckAdControl>("TruckAdControl", managers);
        var social = Add<SocialManager>("SocialManager", managers);
        Add<LeaderboardManager>("LeaderboardManager", managers);
        Add<InitGameCenter>("InitGameCenter", managers);
        // The Flurry rewards: the handler removes itself when it wakes, so they stay off.
        Add<FlurryRewardsHandler>("FlurryRewardsHandler", managers);
        // SessionM's rewards for in-game actions: the handler logs each action the game reports.
        Add<SessionMHandler>("SessionMHandler", managers);

        // The truck ad interstitial: a slide-up panel with the campaign's image, its link and its done button.
        var adPanel = Add<SlideUpPanelScript>("adPanel", gui);
        GameObject adRoot = adPanel.panelParentRoot = Obj("adPanelRoot", adPanel.gameObject, false);
        adPanel.clippingCamera = Obj("adClippingCamera", adPanel.gameObject, false);
        adPanel.dialog = hud.dialog;
        hud.adPanel = adPanel;
        hud.adImage = Add<MeshRenderer>("adImage", adRoot);
        var adClicked = Add<UIButton>("adClickedButton", adRoot);
        Invoked(adClicked, hud, "AdClickedButton");
        Label(adClicked, "Open");
        var adDone = Add<UIButton>("adDoneButton", adRoot);
        Invoked(adDone, hud, "AdDoneButton");
        Label(adDone, "Done");
        hud.adLoadingOverlay = Obj("adLoadingOverlay", gui, false);

        // The game-over and launch ads: the runner and, on its object, the providers it orders by the GameOverAdOrder setting.
        GameObject runner = Obj("GameOverAdRunner", managers);
        hud.adRunner = runner.AddComponent<GameOverAdRunner>();
        var truckAd = runner.AddComponent<TruckAdProvider>();
        truckAd.adPanel = adPanel;
        truckAd.adImage = hud.adImage;
        runner.AddComponent<MessagingAdProvider>();
        runner.AddComponent<NativeAndroidAdProvider>();
        runner.AddComponent<TapjoyAndroidAdProvider>();

        // The friends' leaderboard: hidden until opened, its list of rows, the run's score, and the connect prompt.
        var board = hud.fbLeaderboardPanel = Add<FBLeaderboard>("fbLeaderboardPanel", gui);
        board.list = Add<UIScrollList>("fbLeaderboardList", board.gameObject);
        board.listItemObj = RowTemplate("fbLeaderboardRow", board.gameObject);
        var row = board.listItemObj.gameObject.AddComponent<FBLeaderboardListItem>();
        row.nameLabel = Add<SpriteText>("fbName", row.gameObject);
        row.scoreLabel = Add<SpriteText>("fbScore", row.gameObject);
        row.first = Obj("fbFirst", row.gameObject);
        row.second = Obj("fbSecond", row.gameObject);
        row.third = Obj("fbThird", row.gameObject);
        row.validScoreColor = Color.white;
        row.noScoreColor = Color.yellow;
        board.runScoreText = Add<SpriteText>("fbRunScoreText", board.gameObject);
        board.closeButton = Add<UIButton>("fbLeaderboardCloseButton", board.gameObject);
        board.connectButton = Add<UIButton>("fbLeaderboardConnectButton", board.gameObject);
        board.connectText = Add<SpriteText>("fbLeaderboardConnectText", board.gameObject);
        board.gameObject.SetActive(false);

        // Facebook's connect screen, which SocialManager's prompt opens: connect, or share and invite once connected.
        var connect = social.connectScreen = Add<FBConnectScreen>("fbConnectScreen", gui);
        connect.closeButton = Add<UIButton>("fbConnectCloseButton", connect.gameObject);
        connect.connectButton = Add<UIButton>("fbConnectButton", connect.gameObject);
        connect.shareButton = Add<UIButton>("fbConnectShareButton", connect.gameObject);
        connect.inviteButton = Add<UIButton>("fbConnectInviteButton", connect.gameObject);
        Label(connect.connectButton, "Connect");
        Label(connect.shareButton, "Share");
        Label(connect.inviteButton, "Invite");
        connect.titleText = Add<SpriteText>("fbConnectTitle", connect.gameObject);
        connect.rewardsText = Add<SpriteText>("fbConnectMessage", connect.gameObject);
        connect.gameObject.SetActive(false);

        // Game Center's connect screen, over the achievements.
        AchievementsManager achievements = managers.GetComponentInChildren<AchievementsManager>();
        var gameCenter = achievements.gameCenterScreen = Add<GameCenterConnectScreen>("gameCenterConnectScreen", achievements.panelParent);
        gameCenter.closeButton = Add<UIButton>("gameCenterCloseButton", gameCenter.gameObject);
        gameCenter.connectButton = Add<UIButton>("gameCenterConnectButton", gameCenter.gameObject);
        gameCenter.gameObject.SetActive(false);

        // The Facebook buttons of the options (log out, shown while connected) and stats screens, and the notifications toggle.
        OptionsPanelScript options = hud.optionsPanelScript;
        options.fbButton = Add<UIButton>("optionsFbButton", hud.optionsPanel.gameObject);
        options.fbText = Add<SpriteText>("optionsFbText", options.fbButton.gameObject);
        options.notificationsButton = Add<UIStateToggleBtn>("notificationsButton", hud.optionsPanel.gameObject);
        options.dialog = hud.dialog;
        hud.statsPanel.GetComponent<StatsScript>().fbLeaderboardButton = Add<UIButton>("statsFbLeaderboardButton", hud.statsPanel.gameObject);

        // Game over: the share button opens a choice of Twitter and Facebook; the earn-bucks button is the offerwall's.
        GameOverScript over = hud.gameOverScript;
        GameObject overPanel = hud.gameOverPanel.gameObject;
        var share = Add<UIButton>("gameOverShareButton", overPanel);
        Invoked(share, over, "OpenShareSelect");
        over.shareButton = share.gameObject;
        over.shareSelectDialog = Obj("shareSelectDialog", overPanel);
        over.twitterButton = Add<UIButton>("gameOverTwitterButton", over.shareSelectDialog);
        over.fbButton = Add<UIButton>("gameOverFbButton", over.shareSelectDialog);
        Invoked(Add<UIButton>("shareSelectCloseButton", over.shareSelectDialog), over, "CloseShareSelect");
        Label(share, "Share");
        Label(over.twitterButton, "Tweet");
        Label(over.fbButton, "Facebook");
        over.earnBucksButton = Add<UIButton>("gameOverOfferwallButton", overPanel);
        over.earnBucksButton.gameObject.AddComponent<OfferwallButton>();
        Add<UIButton>("mainMenuOfferwallButton", hud.mainMenuPanel.gameObject).gameObject.AddComponent<OfferwallButton>();

        // The offerwall's choice of offers and videos.
        var dialog = hud.offerwallDialog = Add<OfferwallDialog>("offerwallDialog", gui);
        dialog.optionButtons = new[] { Add<UIButton>("offerwallOption1", dialog.gameObject), Add<UIButton>("offerwallOption2", dialog.gameObject) };
        dialog.optionLabels = new[] { Add<SpriteText>("offerwallOption1Text", dialog.optionButtons[0].gameObject),
            Add<SpriteText>("offerwallOption2Text", dialog.optionButtons[1].gameObject) };
        dialog.cancelButton = Add<UIButton>("offerwallCancelButton", dialog.gameObject);
        dialog.gameObject.SetActive(false);
    }

    /// <summary>A button's caption, in a text named after it.</summary>
    static void Label(UIButton button, string text)
    {
        Add<SpriteText>(button.name + "Text", button.gameObject).Text = text;
    }

    /// <summary>A button that calls a method of a script when tapped.</summary>
    static void Invoked(UIButton button, MonoBehaviour script, string method)
    {
        button.scriptWithMethodToInvoke = script;
        button.methodToInvoke = method;
    }
}
