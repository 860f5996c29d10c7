/*
 * Checks the store in two ways: by starting the game as a process, opening the store from the menu
 * and reading the screens and prefs it prints, and in-process against a fresh store and inventory.
 * The process tests cover listing, buying with both currencies, the starter bundle's countdown,
 * the menu badge and prices from the content server. Each in-process test gets its own data
 * folder, cleared prefs and the bundled prices, and checks prices, buying, equipping, upgrades,
 * billing results and the expandable item button. The collection defined here keeps all in-process
 * tests from running in parallel, because they share engine and prefs state.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using static InProcessGameObjects;

/// <summary>The store as a returning player uses it: open it from the menu, list, buy, equip, close.</summary>
public class StoreTests
{
    const string Player = "\"StartupCount\":1,\"ShowTutorial\":0";

    /// <summary>Starts the game as a returning player with these saved ints, opens the store, types the commands, quits.</summary>
    static string InStore(string ints, params string[] commands)
    {
        var game = new GameRun();
        game.SavePrefs("{" + Player + "," + ints + "}");
        // Opened places the commands between the steps that open the store and a final quit.
        return Checked(game.Start(Opened(commands)));
    }

    static string[] Opened(params string[] commands)
    {
        // Three frames and two seconds let the main menu come up before the store button is
        // tapped.
        return new[] { "frames 3", "wait 2", "tap mainMenuStoreButton", "wait 1" }.Concat(commands).Concat(new[] { "quit" }).ToArray();
    }

    /// <summary>No exception in the store's code (other parts of the game report their own).</summary>
    static string Checked(string output)
    {
        // Only traces naming store-related code fail the test.
        foreach (Match m in Regex.Matches(output, @"EXCEPTION: .*(\n   at .*)*"))
            Assert.DoesNotMatch("Store|ItemButton|ItemsList|InAppPurchase|InAppPrice|Inventory|BucksWidget|SaleIcon|FetchPrices|StarterBundle|Badge", m.Value);
        return output;
    }

    static string Num(float f)
    {
        // The round-trip format with the invariant culture writes a float that reads back
        // unchanged under any machine locale.
        return f.ToString("R", System.Globalization.CultureInfo.InvariantCulture);
    }

    [Fact]
    public void TheMenuOpensTheStoreWhoseCategoriesListTheirItemsAndClosingReturns()
    {
        string output = InStore("\"Coins\":20000,\"SkateboardUpgrade\":3,\"SkateboardUpgradeValue\":100",
            "show", "tap storeRidesButton", "wait 1", "show", "tap storeModesButton", "wait 1", "show", "tap storePowerupsButton", "wait 1", "show", "tap storeBackButton", "frames 2", "show");
        string[] shows = GameRun.Shows(output);
        Assert.Contains("storeTitle: Store", shows[0]);
        // Order matters here: the panel lists SkinnyGuy and then OktoberStreaker at its top.
        Assert.Contains("panel storePanel\n  button SkinnyGuy\n  button OktoberStreaker\n", shows[0]);
        Assert.Contains("  button storeRidesButton\n", shows[0]);
        // Prices are padded with spaces, so the pattern allows any run of them.
        Assert.Matches(@"OktoberStreaker\.price: +5000\n", shows[0]);
        Assert.Contains("OktoberStreaker.sale: Sale!", shows[0]);
        Assert.Contains("SkinnyGuy.state: Equipped", shows[0]);
        Assert.Contains("bigHead.price: 25", shows[0]);
        // The saved upgrade level of 3 shows as maxed out.
        Assert.Contains("SkateboardUpgrade.state: Maxed Out", shows[0]);
        Assert.Contains("Skateboard.count: Owned", shows[0]);
        Assert.DoesNotContain("GemPack", shows[0]);
        Assert.Matches(@"Pogo\.price: +600\n", shows[1]);
        Assert.Contains("PogoUpgrade.state: Upgrade", shows[1]);
        Assert.DoesNotContain("OktoberStreaker", shows[1]);
        Assert.Contains("NormalMode.state: Equipped", shows[2]);
        Assert.Matches(@"HardMode\.price: +7500\n", shows[2]);
        Assert.DoesNotContain("Skateboard", shows[2]);
        Assert.Contains("Resurrects.count: Own: 0", shows[3]);
        Assert.DoesNotContain("storeTitle", shows[4]);
        Assert.DoesNotContain("storePanel", shows[4]);
        Assert.Contains("LOG: Go to main menu", output);
        Assert.Contains("panel mainMenuPanel", shows[4]);
    }

    [Fact]
    public void BuyingEquipablesWithGemsAndBucksChargesThePriceAndTheNextRunWearsThem()
    {
        // Starting from 20000 coins and 30 bucks, the streaker costs 5000 coins and bigHead 25
        // bucks, which leaves 15000 and 5.
        string output = InStore("\"Coins\":20000,\"Bucks\":30",
            "tap OktoberStreaker", "tap storeFunButton", "wait 1", "tap bigHead", "wait 1", "show", "pref Coins", "pref Bucks",
            "pref EQUIPPED.Streaker", "tap storeBackButton", "wait 1", "tap mainMenuPlayButton", "wait 1");
        Assert.Contains("Coins = 15000", output);
        Assert.Contains("Bucks = 5", output);
        Assert.Contains("EQUIPPED.Streaker = OktoberStreaker", output);
        string show = GameRun.Shows(output)[0];
        Assert.Contains("storeGemCount: 15000", show);
        Assert.Contains("storeBucksCount: 5", show);
        Assert.Contains("bigHead.state: Equipped", show);
        Assert.Contains("noFun.state: Activate", show);
        // The next run's start event names what was equipped in the store.
        Assert.Contains("event Starting Game {Streaker=Oktober Streaker, GameMode=Normal, FunMode=Big Head", output);
    }

    [Fact]
    public void TheStarterBundleShowsTheTimeLeftFromItsInstallDateAndTheSettings()
    {
        // Seconds since the Unix epoch, as a float.
        float now = (float)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
        var game = new GameRun();
        // 36 * 3600 seconds puts the install date 36 hours before now.
        game.SavePrefs("{" + Player + "}", "{\"StarterBundleTimeTracker_InstallDate\":" + Num(now - 36 * 3600) + "}");
        string output = Checked(game.Start(Opened("tap storeBucksButton", "wait 1", "show")));
        Assert.Contains("BucksPack.price: $1.99", output);
        // Two hour counts are accepted, so the clock moving between saving and showing, or float
        // rounding of a value this large, cannot fail the match.
        Assert.Matches(@"SmallBundle\.timeLeft: Only 1[12] hours \d+ minutes? +left!", output);

        // Settings kept from the content server: the offer lasts 25 hours.
        game = new GameRun();
        string settings = "{\"StarterBundles\": {\"Duration\": 90000}}";
        // A settings file in the data folder, paired with a matching signature, is used as the
        // cached copy without any server.
        File.WriteAllText(Path.Combine(game.Data, "settings.txt"), settings);
        // The signature takes the form of lowercase hex of the MD5 of the file's UTF-8 bytes.
        string md5 = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(settings))).ToLowerInvariant();
        // The third object holds saved strings, which is where the signature lives.
        game.SavePrefs("{" + Player + "}", "{}", "{\"FetchSettingsSignature\":\"" + md5 + "\"}");
        output = Checked(game.Start(Opened("tap storeBuyBucksButton", "wait 1", "show")));
        // 90000 seconds is 25 hours; with no install date saved, the offer shows one day and zero
        // or one hours left.
        Assert.Matches(@"SmallBundle\.timeLeft: Only 1 day [01] hours? \d+ minutes? +left!", output);

        game = new GameRun();
        // Three days after install the bundle is no longer listed, while the bucks pack still is.
        game.SavePrefs("{" + Player + "}", "{\"StarterBundleTimeTracker_InstallDate\":" + Num(now - 3 * 86400) + "}");
        output = Checked(game.Start(Opened("tap storeBucksButton", "wait 1", "show")));
        Assert.Contains("BucksPack.price", output);
        Assert.DoesNotContain("SmallBundle", output);
    }

    [Fact]
    public void TheStoreButtonsBadgeCountsWhatCanBeBought()
    {
        var game = new GameRun();
        game.SavePrefs("{" + Player + ",\"Coins\":20000,\"Bucks\":30}");
        // With 20000 coins and 30 bucks the badge shows a count; with 100 coins it is hidden
        // altogether.
        Assert.Contains("storeBadgeCount: 21", GameRun.Shows(game.Start("frames 3", "wait 2", "show", "quit"))[0]);
        game = new GameRun();
        game.SavePrefs("{" + Player + ",\"Coins\":100}");
        Assert.DoesNotContain("storeBadgeCount", GameRun.Shows(game.Start("frames 3", "wait 2", "show", "quit"))[0]);
    }

    [Fact]
    public void TheContentServersPricesReplaceTheBundledOnes()
    {
        using (var server = new ContentServer())
        {
            // Items the server's table leaves out lose the bundled sale too: OktoberStreaker shows
            // 10000 with no sale mark.
            File.WriteAllText(Path.Combine(server.Folder, "prices.txt"), "{\"products\": {\"HardMode\": {\"salePrice\": 3000, \"isOnSale\": true}}}");
            var game = new GameRun();
            game.Settings["GAME_CONTENT_URL"] = server.Url;
            game.SavePrefs("{" + Player + "}");
            string[] shows = GameRun.Shows(Checked(game.Start(Opened("tap storeModesButton", "wait 1", "show", "tap storeStreakersButton", "wait 1", "show"))));
            Assert.Matches(@"HardMode\.price: +3000\n", shows[0]);
            Assert.Contains("HardMode.sale: Sale!", shows[0]);
            Assert.Matches(@"OktoberStreaker\.price: +10000\n", shows[1]);
            Assert.DoesNotContain("OktoberStreaker.sale", shows[1]);
        }
    }
}

/// <summary>Tests that make game objects or use prefs in this process share the engine's and the prefs' statics: they run one at
/// a time, and not beside the tests that start the game as its own process.</summary>
[CollectionDefinition("In-process game objects", DisableParallelization = true)]
public class InProcessGameObjects
{
    /// <summary>A new object of that name with that component, inactive unless asked.</summary>
    public static T Part<T>(string name, bool active = false) where T : Component
    {
        // The object is made inactive before the component is added, so the component joins an
        // object that is already inactive.
        var go = new GameObject(name);
        go.SetActive(active);
        return go.AddComponent<T>();
    }

    public static void Step(int frames)
    {
        for (int i = 0; i < frames; i++) Engine.Step();
    }
}

/// <summary>The rules the store rests on, in-process: a fresh store and inventory over empty prefs, with the bundled prices.</summary>
[Collection("In-process game objects")]
public class StoreRuleTests
{
    /// <summary>
    /// The subclass lets the tests call Parse on a string directly, with no download.
    /// </summary>
    class PriceTable : FetchPrices
    {
        public void Load(string contents) { Parse(contents); }
    }

    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets a fresh store and inventory.
    /// </summary>
    readonly StoreManager store = new VersusStoreManager();
    readonly InventoryManager inventory = new InventoryManager();

    public StoreRuleTests()
    {
        // A fresh data folder per instance keeps files saved by one test out of the next.
        Environment.SetEnvironmentVariable("GAME_DATA", Path.Combine(Path.GetTempPath(), "store-rules-" + Guid.NewGuid().ToString("N")));
        PlayerPrefs.DeleteAll();
        // The fresh objects become the singletons the store code reaches through.
        StoreManager.instance = store;
        InventoryManager.instance = inventory;
        // Loading the bundled prices file gives the store its shipped prices before each test.
        new PriceTable().Load(File.ReadAllText(Path.Combine(Resources.Root, "prices.txt")));
    }

    static int Coins { get { return InventoryManager.GetConsumableCount(InventoryManager.ComsumableType.Coins); } }

    [Fact]
    public void PriceSaleAndVisibilityComeFromThePriceTable()
    {
        StoreItem oktober = store.GetProduct("OktoberStreaker"), hard = store.GetProduct("HardMode");
        Assert.Equal(5000, oktober.GetCurrentPrice(store));
        Assert.True(oktober.isOnSale);
        Assert.Equal("Half price!", oktober.saleDesc);
        Assert.Equal(7500, hard.GetCurrentPrice(store));
        Assert.False(hard.isOnSale);

        // A new table replaces the old one: OktoberStreaker's entry has no sale, so its sale ends,
        // and HardMode, marked invisible, can no longer be bought.
        new PriceTable().Load("{\"products\": {\"OktoberStreaker\": {\"price\": 8000}, \"HardMode\": {\"isVisible\": false}}}");
        Assert.Equal(8000, oktober.GetCurrentPrice(store));
        Assert.False(oktober.isOnSale);
        Assert.True(oktober.IsBuyable());
        Assert.False(hard.IsBuyable());
        // Text that is not JSON leaves the current prices untouched.
        new PriceTable().Load("not json");
        Assert.Equal(8000, oktober.GetCurrentPrice(store));
    }

    [Fact]
    public void OnlyAnAffordableItemIsBoughtAndEquippingFillsOneSlotPerEquipType()
    {
        StoreItem oktober = store.GetProduct("OktoberStreaker"), uncensored = store.GetProduct("uncensored");
        Assert.Equal("SkinnyGuy", store.GetEquippedItemOfType(StoreManager.EquipType.Streaker).productKey);
        Assert.Equal("censored", store.GetEquippedItemOfType(StoreManager.EquipType.Censor).productKey);
        // 4999 is one short of the 5000 price, so nothing is charged and nothing is owned.
        KeychainPrefs.SetInt("Coins", 4999);
        store.purchaseAndEquipItem(oktober, InventoryManager.PurchaseType.InGameCurrency);
        Assert.Equal(4999, Coins);
        Assert.False(store.isOwned(oktober));

        KeychainPrefs.SetInt("Coins", 7500);
        // Of the 7500, OktoberStreaker takes 5000 and uncensored the remaining 2500, leaving 0.
        store.purchaseAndEquipItem(oktober, InventoryManager.PurchaseType.InGameCurrency);
        store.purchaseAndEquipItem(uncensored, InventoryManager.PurchaseType.InGameCurrency);
        Assert.Equal(0, Coins);
        Assert.True(store.isOwned(oktober) && store.isEquipped(oktober) && store.isEquipped(uncensored));
        Assert.Same(oktober, inventory.GetCurrentlyEquipped(StoreManager.EquipType.Streaker));
        Assert.Same(uncensored, inventory.GetCurrentlyEquipped(StoreManager.EquipType.Censor));
        // Equipping into one slot leaves the other slots at their defaults.
        Assert.Equal("NormalMode", inventory.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey);
        Assert.Equal("OktoberStreaker", KeychainPrefs.GetString("EQUIPPED.Streaker"));

        // An owned item is equipped again without being charged.
        store.purchaseAndEquipItem(store.GetProduct("SkinnyGuy"), InventoryManager.PurchaseType.InGameCurrency);
        store.purchaseAndEquipItem(oktober, InventoryManager.PurchaseType.InGameCurrency);
        Assert.Equal(0, Coins);
        Assert.Same(oktober, inventory.GetCurrentlyEquipped(StoreManager.EquipType.Streaker));
    }

    [Fact]
    public void AnUpgradeIsBoughtALevelAtATimeUntilItIsMaxedOut()
    {
        var upgrade = (UpgradeItem)store.GetProduct("MowerUpgrade");
        StoreItem mower = store.GetProduct("Mower");
        KeychainPrefs.SetInt("Coins", 14000);
        // Balances after each level; they imply level costs of 1000, 3000 and 9000, each checked
        // against levelCosts.
        int[] coins = { 13000, 10000, 1000 };
        for (int level = 1; level <= 3; level++)
        {
            Assert.Equal(upgrade.levelCosts[level - 1], upgrade.GetCurrentPrice(store));
            Assert.True(upgrade.IsBuyable() && mower.IsBuyable());
            store.purchaseAndEquipItem(upgrade, InventoryManager.PurchaseType.InGameCurrency);
            Assert.Equal(level, inventory.GetItemCount(InventoryManager.UpgradeableType.MowerUpgrade));
            Assert.Equal(upgrade.levelBoosts[level - 1], inventory.GetUpgradeValue(InventoryManager.UpgradeableType.MowerUpgrade));
            Assert.Equal(coins[level - 1], Coins);
        }
        Assert.True(upgrade.IsMaxed());
        Assert.False(upgrade.IsBuyable() || mower.IsBuyable());
        // A maxed upgrade is not bought again, so both the level and the coins stay the same.
        store.purchaseAndEquipItem(upgrade, InventoryManager.PurchaseType.InGameCurrency);
        Assert.Equal(3, inventory.GetItemCount(InventoryManager.UpgradeableType.MowerUpgrade));
        Assert.Equal(1000, Coins);
    }

    [Fact]
    public void BillingAnswersUnpaidAndATestMadeSuccessIsCreditedOnce()
    {
        InAppPurchaseManager billing = null;
        // The billing object is built inside RunBuilding, and three steps let it start.
        Engine.RunBuilding(() => billing = new GameObject("billing").AddComponent<InAppPurchaseManager>());
        Step(3);
        StoreItem gems = store.GetProduct("GemPack"), noAds = store.GetProduct("NoAds");
        int paid = 0, failed = 0;
        InAppPurchaseManager.OnPurchaseSuccessfull grantNoAds = () => { paid++; store.purchaseItem(noAds, InventoryManager.PurchaseType.RealCash); };
        // Console output is captured so the failure event the billing code prints can be read.
        TextWriter console = Console.Out, log = new StringWriter();
        Console.SetOut(log);
        // No purchase has been approved, so both attempts fail and nothing is paid.
        billing.StartPurchase(gems, () => paid++, () => failed++);
        Step(3);
        billing.StartPurchase(noAds, grantNoAds, () => failed++);
        Step(3);
        Console.SetOut(console);
        Assert.Contains("purchaseFailedEvent: ", log.ToString());
        Assert.Equal(2, failed);
        Assert.Equal(0, paid);
        Assert.Equal(0, Coins);
        Assert.False(inventory.IsNoAdsPurchased());

        // ApproveNextPurchase lets the next purchase succeed, and the approved gem pack adds 10000
        // coins.
        GoogleIAB.ApproveNextPurchase();
        billing.StartPurchase(gems, () => paid++, () => failed++);
        Step(6);
        Assert.Equal(10000, Coins);
        // This second gem purchase has no approval and fails; the approval that follows goes to
        // the no-ads purchase, so coins stay at 10000 and failures reach 3.
        billing.StartPurchase(gems, () => paid++, () => failed++);
        GoogleIAB.ApproveNextPurchase();
        billing.StartPurchase(noAds, grantNoAds, () => failed++);
        Step(6);
        Assert.Equal(10000, Coins);
        Assert.Equal(3, failed);
        Assert.Equal(1, paid);
        Assert.True(inventory.IsNoAdsPurchased());

        var bundle = (ProductBundle)store.GetProduct("SmallBundle");
        int bucks = inventory.GetItemCount(InventoryManager.ComsumableType.Bucks);
        GoogleIAB.ApproveNextPurchase();
        // The success callback credits the bundle, adding its soft and premium currency amounts.
        billing.StartPurchase(bundle, () => store.purchaseAndEquipItem(bundle, InventoryManager.PurchaseType.RealCash), () => failed++);
        // Twelve steps leave time for both the purchase and the credit.
        Step(12);
        Assert.Equal(10000 + bundle.softCurrencyAmount, Coins);
        Assert.Equal(bucks + bundle.premiumCurrencyAmount, inventory.GetItemCount(InventoryManager.ComsumableType.Bucks));
        UnityEngine.Object.Destroy(billing.gameObject);
        Step(1);
    }

    [Fact]
    public void AnExpandableButtonWithOnlyItsRegularExpandButtonUpdatesExpandsAndCollapses()
    {
        ItemButtonExpandable button = null;
        AbstractItemsList list = null;
        // The button and its parts are built in one RunBuilding call, and the dialog and list sit
        // on an inactive child.
        Engine.RunBuilding(() =>
        {
            button = new GameObject("expandable").AddComponent<ItemButtonExpandable>();
            Func<string, GameObject> part = name => { var go = new GameObject(name); go.transform.parent = button.transform; return go; };
            button.expandRegButton = part("expand").AddComponent<UIButton>();
            button.buyButton = part("buy").AddComponent<UIButton>();
            button.equipButton = part("equip").AddComponent<UIButton>();
            button.hideUntilExpandOBj = part("details");
            button.expandIcon = part("expandIcon");
            button.equippedCheck = part("equippedCheck");
            button.objectsToShiftOnExpand = new GameObject[0];
            GameObject closed = part("closedDialogAndList");
            closed.SetActive(false);
            store.dialog = closed.AddComponent<GenericDialog>();
            list = closed.AddComponent<AchievementItemList>();
        });
        Step(1);
        // A tap event fed straight to the button's input handler.
        var tap = new POINTER_INFO { evt = POINTER_INFO.INPUT_EVENT.TAP };
        try
        {
            // After InitWith the details stay hidden until the button is expanded.
            button.InitWith(store.GetProduct("bigHead"), list, null);
            Assert.False(button.hideUntilExpandOBj.activeSelf);
            // The first tap expands, showing the details and hiding the expand icon; the second
            // tap collapses it back.
            button.expandRegButton.OnInput(ref tap);
            Assert.True(button.hideUntilExpandOBj.activeSelf && !button.expandIcon.activeSelf);
            button.expandRegButton.OnInput(ref tap);
            Assert.False(button.hideUntilExpandOBj.activeSelf || !button.expandIcon.activeSelf);
        }
        finally
        {
            // Destroying the button destroys its child parts too, and one step lets the
            // destruction take effect.
            UnityEngine.Object.Destroy(button.gameObject);
            Step(1);
        }
    }
}
