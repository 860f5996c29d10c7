// The Game scene, the store's part (store popups, their lists and widgets): see GameScene.cs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static void Store()
    {
        managers.GetComponentInChildren<StoreManager>().dialog = hud.dialog;
        managers.GetComponentInChildren<InAppPurchaseManager>().dialog = hud.dialog;

        // The store: the in-game-currency items by category, the store's gem count and a bucks widget in its header.
        StorePopupManager store = hud.storePopup;
        GameObject unused;
        GameObject root = StorePopup(store, "store", "Store", out unused, StoreManager.CategoryType.InGameCurrency);
        store.gemsCountText = Add<SpriteText>("storeGemCount", root);
        store.gemBalance = Obj("storeGemBalance", root);
        store.bucksBalance = Obj("storeBucksBalance", root);
        Widget("storeBucks", root, InventoryManager.ComsumableType.Bucks, "Store Bucks Widget");
        GameObject categories = Obj("storeCategories", root);
        store.allCategoryButton = Category("storeAllButton", categories, null);
        store.streakerCategoryButton = Category("storeStreakersButton", categories, "Streakers");
        store.mountCategoryButton = Category("storeRidesButton", categories, "Toy Rides");
        store.pwrUpCategoryButton = Category("storePowerupsButton", categories, "Single Use");
        store.gameModeCategoryButton = Category("storeModesButton", categories, "Difficulty");
        store.funModeCategoryButton = Category("storeFunButton", categories, "Fun Stuff");

        // The in-app store: gems, bucks, spins, no ads and bundles for real money, with the balance of the section shown.
        StorePopupManager inApp = hud.inAppStorePopup;
        root = StorePopup(inApp, "inApp", "Get More", out unused,
            StoreManager.CategoryType.InAppCurrency, StoreManager.CategoryType.InAppPremiumCurrency, StoreManager.CategoryType.InAppSpins);
        BucksWidget gems = Widget("inAppGems", root, InventoryManager.ComsumableType.Coins, "In App Gems Widget");
        inApp.gemsCountText = gems.bucksCountText;
        inApp.gemBalance = gems.gameObject;
        inApp.bucksBalance = Widget("inAppBucks", root, InventoryManager.ComsumableType.Bucks, "In App Bucks Widget").gameObject;
        // It has no category row: its category buttons stay among the unused parts.
        inApp.allCategoryButton = Category("inAppAllButton", unused, null);
        inApp.streakerCategoryButton = Category("inAppStreakersButton", unused, null);
        inApp.mountCategoryButton = Category("inAppRidesButton", unused, null);
        inApp.pwrUpCategoryButton = Category("inAppPowerupsButton", unused, null);
        inApp.gameModeCategoryButton = Category("inAppModesButton", unused, null);
        inApp.funModeCategoryButton = Category("inAppFunButton", unused, null);

        // The main menu's store button: its sale icon lights up while anything is on sale.
        SaleIcon(hud.mainMenuStoreButton.gameObject, null);
    }

    /// <summary>A store popup's insides under its panelParentRoot (hidden with it): title, list, back and currency buttons. Rows are
    /// bought by a tap, so the select-then-buy button stays among the unused parts (hidden).</summary>
    static GameObject StorePopup(StorePopupManager popup, string prefix, string title, out GameObject unused, params StoreManager.CategoryType[] include)
    {
        // The popup shows and hides its root; as a panel it lists its buttons (its rows too) while it shows.
        GameObject root = popup.panelParentRoot;
        root.name = prefix + "Panel";
        root.AddComponent<UIBistateInteractivePanel>().BringIn();
        popup.dialog = hud.dialog;
        popup.categoriesToInclude = include;
        popup.clippingCamera = Obj(prefix + "ClippingCamera", popup.gameObject);
        popup.clippingCamera.AddComponent<Camera>();
        popup.titleText = Add<SpriteText>(prefix + "Title", root);
        popup.titleText.Text = title;
        popup.gemTitle = Add<MeshRenderer>(prefix + "GemTitle", root);
        popup.buckTitle = Add<MeshRenderer>(prefix + "BucksTitle", root);
        popup.loadingPanel = Obj(prefix + "Loading", root);
        popup.backButton = Add<UIButton>(prefix + "BackButton", root);
        popup.buyGemsButton = Add<UIButton>(prefix + "BuyGemsButton", root);
        popup.buyBucksButton = Add<UIButton>(prefix + "BuyBucksButton", root);
        popup.buySpinsButton = Add<UIButton>(prefix + "BuySpinsButton", root);
        popup.earnBucksButton = Add<UIButton>(prefix + "EarnBucksButton", root);
        unused = Obj(prefix + "Unused", root, false);
        popup.buySelectedItemButton = Add<UIButton>(prefix + "BuyNowButton", unused);
        SaleIcon(popup.buyGemsButton.gameObject, "Gems");
        SaleIcon(popup.buyBucksButton.gameObject, "Bucks");

        var list = (StoreAchievementItemList)popup.scrollListObject;
        list.clippingCamera = popup.clippingCamera;
        list.list = Add<UIScrollList>(prefix + "ScrollList", list.gameObject);
        list.list.itemSpacing = 0.2f;
        list.itemButtonPrefab = (ItemButton)Resources.Load("Prefabs/StoreItemButton", typeof(ItemButton));
        return root;
    }

    /// <summary>A category toggle with the sale icon of its section.</summary>
    static UIStateToggleBtn Category(string name, GameObject parent, string saleSection)
    {
        var button = Add<UIStateToggleBtn>(name, parent);
        button.stateNames = new[] { "Off", "On" };
        if (saleSection != null) SaleIcon(button.gameObject, saleSection);
        return button;
    }

    /// <summary>A balance with a button that opens the in-app store on that currency.</summary>
    static BucksWidget Widget(string name, GameObject parent, InventoryManager.ComsumableType currency, string origin)
    {
        var widget = Add<BucksWidget>(name, parent);
        widget.consumableType = currency;
        widget.origin = origin;
        widget.inAppStore = hud.inAppStorePopup;
        widget.bucksCountText = Add<SpriteText>(name + "Count", widget.gameObject);
        widget.moreBucksButton = Add<UIButton>(name + "Button", widget.gameObject);
        return widget;
    }

    /// <summary>A sale icon on a button: for one store section, or (no section) for any sale.</summary>
    static void SaleIcon(GameObject button, string section)
    {
        var icon = Add<SaleIcon>("saleIcon", button);
        icon.gameObject.AddComponent<MeshRenderer>();
        icon.saleSectionName = section ?? "";
        icon.activateIfAnySale = section == null;
    }
}
