/*
 * Ends a run: saves its distance and stats, checks achievement thresholds, keeps daily distance
 * totals and plays the death sequences that lead into the game-over screen. GameOverForReals reads
 * this run's counters (distance, gems, score, hit counts, resurrections, spins) and reports each
 * threshold that is met. It collects the display order of each achievement whose report returns
 * true, then saves the daily totals through SetDistance and hands the list to the HUD's game-over
 * screen. GetDailyDistance loads or resets the daily totals against network time and a stored
 * timer. The death coroutines share GameOverCleanupBeforeAnimation, which sets the dying state and
 * stops looping sounds before GameOver or TutorialReset runs.
 */
using System;
using System.Collections;
using UnityEngine;

public partial class PlayerController : MonoBehaviour
{
    /// <summary>
    /// Order matters: counters and achievements are handled first, then SetDistance, and only then
    /// the HUD's GameOver(list), so the screen gets the finished list. Each check uses &amp;&amp;,
    /// so a report call is made only when its threshold is met.
    /// </summary>
    public void GameOverForReals()
    {
        // The fraction is dropped before adding. For example, totalDist 12000 and Distance 845.7
        // store 12845.
        KeychainPrefs.SetInt("totalDistance", totalDist + (int)Distance);
        KeychainPrefs.SetInt("runDistance", (int)Distance);
        StatsTracking.GameOverStats(GetDistance(), (int)ringCollector.currRings, bucksCollected, spinsCollected, gameMode.productName);
        // Holds displayOrder values only for reports that returned true. It is printed near the
        // end and passed to gameHud.GameOver.
        System.Collections.Generic.List<int> list = new System.Collections.Generic.List<int>();
        // A run of 2400 makes no report here. A run of 12000 passes both this check and the 10000
        // check below.
        if (Distance >= 2500f && AchievementsManager.instance.ReportAchievementComplete("streaker.2500m"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.2500m").displayOrder);
        }
        if (Distance >= 10000f && AchievementsManager.instance.ReportAchievementComplete("streaker.10000m"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.10000m").displayOrder);
        }
        // The whole-gem count is added before the thresholds. Those thresholds are separate, so a
        // run with 600 gems passes both the 250 and 500 checks.
        StatsTracking.gemCount += (int)ringCollector.currRings;
        if (ringCollector.currRings >= 250f)
        {
            if (AchievementsManager.instance.ReportAchievementComplete("streaker.250gems"))
            {
                list.Add(AchievementsManager.instance.AchievementForCode("streaker.250gems").displayOrder);
            }
            // Some milestones also log an action when a session handler instance exists. The log
            // happens whether or not the achievement report returned true.
            if (SessionMHandler.Instance != null)
            {
                SessionMHandler.Instance.LogAction("streaker.250gems");
            }
        }
        if (ringCollector.currRings >= 500f && AchievementsManager.instance.ReportAchievementComplete("streaker.500gems"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.500gems").displayOrder);
        }
        if (ringCollector.currRings >= 1000f)
        {
            if (AchievementsManager.instance.ReportAchievementComplete("streaker.1000gems"))
            {
                list.Add(AchievementsManager.instance.AchievementForCode("streaker.1000gems").displayOrder);
            }
            if (SessionMHandler.Instance != null)
            {
                SessionMHandler.Instance.LogAction("streaker.1000gems");
            }
        }
        if (ringCollector.currRings >= 2500f)
        {
            if (AchievementsManager.instance.ReportAchievementComplete("streaker.2500gems"))
            {
                list.Add(AchievementsManager.instance.AchievementForCode("streaker.2500gems").displayOrder);
            }
            if (SessionMHandler.Instance != null)
            {
                SessionMHandler.Instance.LogAction("streaker.2500gems");
            }
        }
        // GetScore is read again for each threshold. A score of 300000 passes the 25000, 100000
        // and 250000 checks in turn.
        if (gameHud.GetScore() >= 25000L && AchievementsManager.instance.ReportAchievementComplete("streaker.25000points"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.25000points").displayOrder);
        }
        if (gameHud.GetScore() >= 100000L)
        {
            if (AchievementsManager.instance.ReportAchievementComplete("streaker.100000points"))
            {
                list.Add(AchievementsManager.instance.AchievementForCode("streaker.100000points").displayOrder);
            }
            if (SessionMHandler.Instance != null)
            {
                SessionMHandler.Instance.LogAction("streaker.100000points");
            }
        }
        if (gameHud.GetScore() >= 250000L && AchievementsManager.instance.ReportAchievementComplete("streaker.250000points"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.250000points").displayOrder);
        }
        if (gameHud.GetScore() >= 500000L && AchievementsManager.instance.ReportAchievementComplete("streaker.500000points"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.500000points").displayOrder);
        }
        if (gameHud.GetScore() >= 1000000L && AchievementsManager.instance.ReportAchievementComplete("streaker.1000000points"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.1000000points").displayOrder);
        }
        if (gameHud.GetScore() >= 2500000L && AchievementsManager.instance.ReportAchievementComplete("streaker.2500000points"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.2500000points").displayOrder);
        }
        if (gameHud.GetScore() >= 5000000L && AchievementsManager.instance.ReportAchievementComplete("streaker.5000000points"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.5000000points").displayOrder);
        }
        // These run flags are set during the run and are only read here.
        if (run2500NoTrip && AchievementsManager.instance.ReportAchievementComplete("streaker.run2500NoTrip"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.run2500NoTrip").displayOrder);
        }
        if (run5000NoTrip && AchievementsManager.instance.ReportAchievementComplete("streaker.run5000NoTrip"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.run5000NoTrip").displayOrder);
        }
        if (run500NoGems)
        {
            if (AchievementsManager.instance.ReportAchievementComplete("streaker.run500NoGems"))
            {
                list.Add(AchievementsManager.instance.AchievementForCode("streaker.run500NoGems").displayOrder);
            }
            if (SessionMHandler.Instance != null)
            {
                SessionMHandler.Instance.LogAction("streaker.run500NoGems");
            }
        }
        if (run1000NoGems && AchievementsManager.instance.ReportAchievementComplete("streaker.run1000NoGems"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.run1000NoGems").displayOrder);
        }
        // One resurrection passes the first check. Two or more pass both this check and the next.
        if (resurrectionsUsed > 0 && AchievementsManager.instance.ReportAchievementComplete("streaker.useResurrectOnce"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.useResurrectOnce").displayOrder);
        }
        if (resurrectionsUsed > 1)
        {
            if (AchievementsManager.instance.ReportAchievementComplete("streaker.useResurrectTwice"))
            {
                list.Add(AchievementsManager.instance.AchievementForCode("streaker.useResurrectTwice").displayOrder);
            }
            if (SessionMHandler.Instance != null)
            {
                SessionMHandler.Instance.LogAction("strekaer.useResurrectTwice");
            }
        }
        // The daily total must be strictly above 42195 for this action to be logged. No
        // achievement is reported here.
        if (DailyDistanceTotal > 42195f && SessionMHandler.Instance != null)
        {
            SessionMHandler.Instance.LogAction("streaker.dailyMarathon");
        }
        InventoryManager inventory = InventoryManager.instance;
        System.Collections.Generic.List<UpgradeItem> upgrades = new System.Collections.Generic.List<UpgradeItem>();
        System.Collections.Generic.List<StoreItem> ownedMounts = new System.Collections.Generic.List<StoreItem>();
        System.Collections.Generic.List<StoreItem> ownedStreakers = new System.Collections.Generic.List<StoreItem>();
        // The first pass collects every upgrade item from the full product list. The second pass
        // collects owned products whose subCategory exactly matches one of the two category
        // strings.
        foreach (StoreItem product in StoreManager.instance.GetProductList().Values)
        {
            if (product is UpgradeItem)
            {
                upgrades.Add((UpgradeItem)product);
            }
        }
        foreach (StoreItem product in StoreManager.instance.GetProductList().Values)
        {
            if (product.subCategory == "Mounts" && inventory.OwnsItem(product.productKey))
            {
                ownedMounts.Add(product);
            }
            else if (product.subCategory == "Streakers" && inventory.OwnsItem(product.productKey))
            {
                ownedStreakers.Add(product);
            }
        }
        // Starts true and is cleared by any powerup upgrade with a count of zero. If the list has
        // no powerup upgrades, it stays true.
        bool allPowerupsBought = true;
        foreach (UpgradeItem upgrade in upgrades)
        {
            if (inventory.GetItemCount(upgrade.upgradableType) == 0 && upgrade.subCategory.Contains("Powerups"))
            {
                allPowerupsBought = false;
            }
        }
        if (allPowerupsBought && AchievementsManager.instance.ReportAchievementComplete("streaker.storeRank1"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.storeRank1").displayOrder);
        }
        // Same pattern as above with a bar of 6. A single powerup upgrade at count 5 blocks this
        // report.
        bool allPowerupsAtRank6 = true;
        foreach (UpgradeItem upgrade in upgrades)
        {
            if (inventory.GetItemCount(upgrade.upgradableType) < 6 && upgrade.subCategory.Contains("Powerups"))
            {
                allPowerupsAtRank6 = false;
            }
        }
        if (allPowerupsAtRank6 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeRank6"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.storeRank6").displayOrder);
        }
        // Only upgrades outside the powerup subcategory count here. One of them at count 3 or more
        // is enough.
        bool anyMountUpgradeAt3 = false;
        foreach (UpgradeItem upgrade in upgrades)
        {
            if (inventory.GetItemCount(upgrade.upgradableType) >= 3 && !upgrade.subCategory.Contains("Powerups"))
            {
                anyMountUpgradeAt3 = true;
            }
        }
        if (anyMountUpgradeAt3 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy2Mounts"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy2Mounts").displayOrder);
        }
        // Every non-powerup upgrade must reach count 3. An empty set leaves the flag true.
        bool allMountUpgradesAt3 = true;
        foreach (UpgradeItem upgrade in upgrades)
        {
            if (inventory.GetItemCount(upgrade.upgradableType) < 3 && !upgrade.subCategory.Contains("Powerups"))
            {
                allMountUpgradesAt3 = false;
            }
        }
        if (allMountUpgradesAt3 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy4Mounts"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy4Mounts").displayOrder);
        }
        // These thresholds (2, 4 and 7) count only the owned products in the streaker subcategory.
        if (ownedStreakers.Count >= 2 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy2Streakers"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy2Streakers").displayOrder);
        }
        if (ownedStreakers.Count >= 4 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy4Streakers"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy4Streakers").displayOrder);
        }
        if (ownedStreakers.Count >= 7 && AchievementsManager.instance.ReportAchievementComplete("streaker.storeBuy8Streakers"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.storeBuy8Streakers").displayOrder);
        }
        if (hitBeehive >= 5 && AchievementsManager.instance.ReportAchievementComplete("streaker.hitBeehive"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.hitBeehive").displayOrder);
        }
        if (hitGnomes >= 30 && AchievementsManager.instance.ReportAchievementComplete("streaker.hitGnomes"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.hitGnomes").displayOrder);
        }
        // The game mode is matched by a case-sensitive substring of the equipped product key. Both
        // this check and the distance bar must pass.
        if (Distance >= 8000f && inventory.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Experienced") && AchievementsManager.instance.ReportAchievementComplete("streaker.hardcore"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.hardcore").displayOrder);
        }
        if (Distance >= 8000f && inventory.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Hard") && AchievementsManager.instance.ReportAchievementComplete("streaker.insane"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.insane").displayOrder);
        }
        if (gameHud.GetScore() >= 1000000L && inventory.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Hard") && AchievementsManager.instance.ReportAchievementComplete("streaker.hard1000000points"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.hard1000000points").displayOrder);
        }
        if (gameHud.GetScore() >= 5000000L && inventory.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Hard") && AchievementsManager.instance.ReportAchievementComplete("streaker.score5000000Hard"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.score5000000Hard").displayOrder);
        }
        if (Distance >= 10000f && inventory.GetCurrentlyEquipped(StoreManager.EquipType.GameMode).productKey.Contains("Insane") && AchievementsManager.instance.ReportAchievementComplete("streaker.run10000Insane"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.run10000Insane").displayOrder);
        }
        // Marks the equipped streaker under the key productKey + "5000m". This happens before the
        // check below, so this run already counts toward it.
        if (Distance >= 5000f)
        {
            KeychainPrefs.SetInt(inventory.GetCurrentlyEquipped(StoreManager.EquipType.Streaker).productKey + "5000m", 1);
        }
        // Stays false unless at least seven streakers are owned, so with fewer the loop is skipped
        // entirely.
        bool eachStreakerRan5000m = false;
        // Every owned streaker needs its 5000m flag. A single zero clears eachStreakerRan5000m, and
        // the loop still prints the entries that are set.
        if (ownedStreakers.Count >= 7)
        {
            eachStreakerRan5000m = true;
            foreach (StoreItem streaker in ownedStreakers)
            {
                if (KeychainPrefs.GetInt(streaker.productKey + "5000m") == 0)
                {
                    eachStreakerRan5000m = false;
                }
                else
                {
                    print("-----------------" + streaker.productKey + " has completed AITF");
                }
            }
        }
        if (eachStreakerRan5000m && AchievementsManager.instance.ReportAchievementComplete("streaker.run5000EachStreaker"))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.run5000EachStreaker").displayOrder);
        }
        // These counters add this run's count to a running total. They are called only when the
        // count is positive, and a true return adds the display order.
        if (hitBanana > 0 && AchievementsManager.instance.IncrementAchievementCount("streaker.hitBanana", hitBanana))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.hitBanana").displayOrder);
        }
        if (hitHydrant > 0 && AchievementsManager.instance.IncrementAchievementCount("streaker.hitHydrant", hitHydrant))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.hitHydrant").displayOrder);
        }
        if (buttFireNum > 0 && AchievementsManager.instance.IncrementAchievementCount("streaker.buttFire", buttFireNum))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.buttFire").displayOrder);
        }
        // The distance is truncated first, so a run of 0.9 adds nothing.
        if ((int)Distance > 0)
        {
            if (AchievementsManager.instance.IncrementAchievementCount("streaker.marathon", (int)Distance))
            {
                list.Add(AchievementsManager.instance.AchievementForCode("streaker.marathon").displayOrder);
            }
        }
        // Spins are counted by the difference from the total saved at the last game over. For
        // example, totalSpins 40 against a saved 32 adds 8 to the slot achievement. The saved
        // value is then overwritten below, so each spin is counted once. If the saved total is
        // ever higher, newSpins is zero or negative and nothing is added.
        int newSpins = SpinnerManager.GetInstance.totalSpins - KeychainPrefs.GetInt("totalSpins");
        if (newSpins > 0 && AchievementsManager.instance.IncrementAchievementCount("streaker.useSlot25", newSpins))
        {
            list.Add(AchievementsManager.instance.AchievementForCode("streaker.useSlot25").displayOrder);
        }
        KeychainPrefs.SetInt("totalSpins", SpinnerManager.GetInstance.totalSpins);
        // Runs only when the platform constant matches. Dots in each leaderboard ID become
        // underscores, so "a.b.c" is sent as "a_b_c". The three reports are committed together
        // afterwards.
        if ("Amazon" == GameConstants.app_platform)
        {
            AchievementsManager.instance.ReportLeaderboard(LeaderboardManager.scoreLeaderboardID.Replace('.', '_'), gameHud.GetScore());
            AchievementsManager.instance.ReportLeaderboard(LeaderboardManager.coinLeaderboardID.Replace('.', '_'), (long)ringCollector.currRings);
            AchievementsManager.instance.ReportLeaderboard(LeaderboardManager.distanceLeaderboardID.Replace('.', '_'), (long)Distance);
            AchievementsManager.instance.CommitReporting();
        }
        print("------- INDEX LIST -------");
        foreach (int index in list)
        {
            print("INDEX - " + index);
        }
        // Saves the daily totals before the particles, chaser and HUD are shut down.
        SetDistance();
        // The current tile is captured before the chaser and HUD game-over calls.
        Tile tile = tileGenerator.currentTile;
        originalChaser.GameOver();
        PowerupManager.instance.ToggleAllParticles(false);
        GemParticleManager.instance.Reset();
        gameHud.ScoreSet();
        gameHud.GameOver(list);
        // When lastHit exists, it is renamed to the tile's name. Otherwise it takes the tile's own
        // transform, so lastHit is set after this block.
        if (lastHit)
        {
            lastHit.name = tile.name;
        }
        else
        {
            lastHit = tile.transform;
        }
        // The menu loop starts only if music is on and its volume is above zero.
        if (soundManager.GetMusicOn() && soundManager.GetMusicVol() > 0f)
        {
            soundManager.PlaySoundLoopingNoSource(gameHud.menuLoop, SoundManager.SoundType.Music, true);
        }
    }

    /// <summary>
    /// Writes the last run's distance on every call. The daily totals are saved only when a network
    /// time was obtained. With a saved timer, the current daily fields are stored. Without one, the
    /// stored bux and spin totals, the in-memory total and both seen flags are zeroed.
    /// </summary>
    private void SetDistance()
    {
        KeychainPrefs.SetInt("lastrundistance", (int)Distance);
        DateTime ntpTime = SpinnerManager.GetInstance.GetNtpTime();
        if (ntpTime != DateTime.MinValue)
        {
            if (KeychainPrefs.HasKey("bucksTimer"))
            {
                KeychainPrefs.SetFloat("dailyRuns", DailyDistanceBux);
                KeychainPrefs.SetFloat("dailyRunsSpins", DailyDistanceSpins);
                KeychainPrefs.SetFloat("dailyRunsTotal", DailyDistanceTotal);
            }
            else
            {
                DailyDistanceTotal = 0f;
                KeychainPrefs.SetFloat("dailyRuns", 0f);
                KeychainPrefs.SetFloat("dailyRunsSpins", 0f);
                KeychainPrefs.SetInt("hasSeenDailyForceToSpin", 0);
                KeychainPrefs.SetInt("hasSeenDailyForceToStore", 0);
            }
        }
        else
        {
            UtilScript.Log("NTP Server unavailable, not incrementing distance.");
        }
    }

    /// <summary>
    /// Sets connectedToNTP from whether a network time came back. With no saved timer, it stamps a
    /// new one and zeroes the fields. With a saved timer, it loads the stored totals or resets them
    /// once the timer has passed.
    /// </summary>
    private void GetDailyDistance()
    {
        DateTime ntpTime = SpinnerManager.GetInstance.GetNtpTime();
        if (ntpTime != DateTime.MinValue)
        {
            connectedToNTP = true;
            if (KeychainPrefs.HasKey("bucksTimer"))
            {
                string savedTimer = KeychainPrefs.GetString("bucksTimer");
                // A reset needs ntpTime to be strictly more than 24 hours after the saved stamp. A
                // stamp from 10:00 resets at 10:30 the next day but loads the saved totals at
                // 09:00. Exactly 24 hours also loads them.
                if (ntpTime.CompareTo(DateTime.Parse(savedTimer).Add(new TimeSpan(24, 0, 0))) > 0)
                {
                    KeychainPrefs.SetString("bucksTimer", ntpTime.ToString());
                    KeychainPrefs.SetFloat("dailyRuns", 0f);
                    KeychainPrefs.SetFloat("dailyRunsSpins", 0f);
                    KeychainPrefs.SetFloat("dailyRunsTotal", 0f);
                    DailyDistanceBux = 0f;
                    DailyDistanceSpins = 0f;
                    DailyDistanceTotal = 0f;
                    KeychainPrefs.SetInt("currentBucksMilestone", 0);
                }
                else
                {
                    DailyDistanceBux = KeychainPrefs.GetFloat("dailyRuns");
                    DailyDistanceSpins = KeychainPrefs.GetFloat("dailyRunsSpins");
                    DailyDistanceTotal = KeychainPrefs.GetFloat("dailyRunsTotal");
                }
            }
            else
            {
                KeychainPrefs.SetString("bucksTimer", ntpTime.ToString());
                DailyDistanceBux = 0f;
                DailyDistanceSpins = 0f;
                DailyDistanceTotal = 0f;
                KeychainPrefs.SetInt("currentBucksMilestone", 0);
            }
        }
        else
        {
            connectedToNTP = false;
            UtilScript.Log("NTP Server unavailable, not grabbing distance.");
        }
    }

    /// <summary>
    /// The fixed waits are 0.3, 1.1 and 2.5 seconds, which sum to the 3.9 subtracted at the end, so
    /// the sequence lasts length. For example, length 5 leaves a final wait of 1.1 seconds. The
    /// sequence ends in TutorialReset or GameOver(true).
    /// </summary>
    private IEnumerator HeadStuckInFence (float length)
    {
        GameOverCleanupBeforeAnimation(false);

        yield return new WaitForSeconds(0.3f);

        fenceHole.enabled = true;
        stretchNeck = true;

        yield return new WaitForSeconds(1.1f);

        soundManager.PlaySoundNoSource(fencePullSound, soundManager.GetSoundVol(), SoundManager.SoundType.GameSounds, 1f, 0f);

        yield return new WaitForSeconds(2.5f);

        stretchNeck = false;
        StartCoroutine(PlayParticleAndDie(woodParticle));
        yield return new WaitForSeconds(length - 3.9f);

        if (tileGenerator.tutorial)
            TutorialReset();
        else
            GameOver(true);
    }

    /// <summary>
    /// Shared by the fence, timeout and tackle deaths. It puts the player into the dying state,
    /// clears any mount, beehive and slide, hides the pause button, stops every looping sound and
    /// plays the game-over sound.
    /// </summary>
    void GameOverCleanupBeforeAnimation(bool disableShadow)
    {
        censorBar.ActivateBox();

		if (currMount)
			LoseMount(null);
		
        if (beehiveHead)
        {
            smallHead = false;
            // Moves the beehive mesh and particles to layer 11, the same layer
            // HideParticleEmitters uses while the emitters are hidden.
            permanentBeehive.GetComponentInChildren<SkinnedMeshRenderer>().gameObject.layer = 11;
            permanentBeehive.GetComponentInChildren<ParticleSystem>().gameObject.layer = 11;
        }

        if (beehiveInstantiated)
            Destroy(beehiveInstantiated.gameObject);

        myCam.ScreenShake(true);

        StopCoroutine("Slide");
        sliding = 0;
        // The blob shadow stays visible unless the caller passes disableShadow as true.
        blobShadowProjector.renderer.enabled = !disableShadow;

        gameHud.inGameHud.pauseButton.gameObject.SetActive(false);

        dying = true;
        smallHead = false;

        // Stops both the player's and the chaser's loops before music is paused. After that, only
        // the game-over sound plays.
        ResetLoopingSounds();
        originalChaser.ResetLoopingSounds();

        soundManager.PauseMusic();

        soundManager.PlaySoundNoSource(gameOverSound, soundManager.GetSoundVol(), SoundManager.SoundType.Music, 1f, 0f);
    }

    /// <summary>
    /// Starts emptying the HUD meter and runs the shared cleanup. It then waits length seconds,
    /// after which the tutorial resets or stretchNeck and pauseShift are cleared and GameOver(true)
    /// runs.
    /// </summary>
    public IEnumerator GameOverTimeOut (float length, bool disableShadow = false)
    {
        StartCoroutine(gameHud.EmptyMeter(true));

        Tile target = tileGenerator.currentTile;

        GameOverCleanupBeforeAnimation(disableShadow);

        if (tileGenerator.tutorial)
        {
            yield return new WaitForSeconds(length);
            TutorialReset();
        }
        else
        {
			yield return new WaitForSeconds(length);
			
            stretchNeck = false;
            pauseShift = false;
            GameOver(true);
        }
    }

    /// <summary>
    /// Fires 1.25 seconds before timeToWait ends. For example, 3 seconds waits 1.75. Then it swaps
    /// to the black material, removes the censor box and plays the dust particle.
    /// </summary>
    private IEnumerator TurnBlack (float timeToWait)
    {
        yield return new WaitForSeconds(timeToWait - 1.25f);

        playerRenderer.material = blackMaterial;

        censorBar.DeactivateBox();

        StartCoroutine(PlayParticleAndDie(dustParticle));
    }

    /// <summary>
    /// Waits clip length × Time.timeScale × 0.95, so a 1-second clip at scale 1 waits 0.95 seconds.
    /// </summary>
    IEnumerator LookBackAnimation ()
    {
        _animation.CrossFade("lookBack");

        yield return new WaitForSeconds((_animation["lookBack"].length * Time.timeScale) * .95f);

        // Returns to the run clip only if lookBack is still playing, so any clip started in the
        // meantime is left alone.
        if (_animation.IsPlaying("lookBack"))
            _animation.CrossFade("run");
    }

    /// <summary>
    /// Does nothing during a death, an active powerup or while mounted. Otherwise it tilts the fire
    /// control 90 degrees on x, which FlameButtNormalRotation puts back to zero.
    /// </summary>
    IEnumerator FlameButtOn()
    {
        if (isPlayingDeath || anyPowerUpActive)
            yield break;
        if (currMount)
            yield break;

        Quaternion rotation = Quaternion.identity;
        rotation.eulerAngles = new Vector3(90, 0, 0);
        buttFireControl.localRotation = rotation;

        // The loop is created only once and reused while it exists. ResetLoopingSounds nulls it,
        // which causes a new one to be made next time.
        if (!buttFireLoop)
            buttFireLoop = soundManager.PlaySoundLoopingNoSource(buttFireLoopSound, SoundManager.SoundType.GameSounds);

        buttFireLoop.Play();

        buttFire.emit = true;
        buttFireSmoke.emit = true;

        // This run counter is reported to the buttFire achievement in GameOverForReals.
        buttFireNum++;
    }

    void FlameButtNormalRotation()
    {
        Quaternion rotation = Quaternion.identity;
        rotation.eulerAngles = new Vector3(0, 0, 0);
        buttFireControl.localRotation = rotation;
    }

    /// <summary>
    /// Plays three stages in turn. A positive slideTimer aborts at any stage check. buttFireCheck
    /// is cleared after the first clip, and FlameButtOff sets it again, so each later clip plays
    /// only while it stays false and no death is playing.
    /// </summary>
    IEnumerator FlameButtAnimation()
    {
        if (isPlayingDeath || anyPowerUpActive)
            yield break;  

        FlameButtNormalRotation();

        if (slideTimer > 0)
            yield break;

        _animation.Play("FUCK");

        yield return new WaitForSeconds(_animation["FUCK"].length);
        
        buttFireCheck = false;

        if (slideTimer > 0)
            yield break;
        
        if (!buttFireCheck && !isPlayingDeath)
            _animation.Play("buttFire");
        
        yield return new WaitForSeconds(_animation["buttFire"].length * 4);

        if (slideTimer > 0)
            yield break;
        
        if (!buttFireCheck && !isPlayingDeath)
            _animation.Play("buttFireExit");
        
        // Four steps each multiply the loop volume by 0.75, leaving about 0.32 of it over one
        // exit-clip length.
        int numIterations = 4;
        for (int i = 0; i < numIterations; ++i)
        {
            if (buttFireLoop)
                buttFireLoop.volume *= .75f;

            yield return new WaitForSeconds(_animation["buttFireExit"].length * .25f);
        }

        slideCount = 0;
        if (!buttFireCheck && !isPlayingDeath)
            Running(true);

        FlameButtOff();
    }

    /// <summary>
    /// Stops FlameButtAnimation by name and hands the loop back to the sound manager. Setting
    /// buttFireCheck keeps a still-running animation from starting further clips.
    /// </summary>
    void FlameButtOff()
    {
        StopCoroutine("FlameButtAnimation");

        if (buttFireLoop)
        {
            buttFireLoop.Stop();
            soundManager.RemoveAndDestroyLoopingSound(buttFireLoop);
        }

        buttFireCheck = true;
        buttFire.emit = false;
        buttFireSmoke.emit = false;
    }

    /// <summary>
    /// Restores the original material if shadowing, zeroes vertical speed and snaps the player to
    /// 1.49 below the floor before the shared cleanup.
    /// </summary>
    public void TackleAnimation ()
    {
        if (shadowing)
            playerRenderer.material = origMaterial;

        verticalSpeed = 0f;
        myTransform.position = new Vector3(myTransform.position.x, GetCurrentFloor() - 1.49f, myTransform.position.z);

        GameOverCleanupBeforeAnimation(false);
        
        // Cancels every running coroutine on this component, including other death sequences, so
        // the tackle clip is the only one left. StopAfterTackle is started afterwards, so it keeps
        // running.
        StopAllCoroutines();
        _animation.Stop();
        _animation.Play("tackle");
        
        isPlayingDeath = true;

        dying = true;
        smallHead = false;
        StartCoroutine(StopAfterTackle());
    }

    /// <summary>
    /// Clears startGame once the tackle clip's length has passed.
    /// </summary>
    IEnumerator StopAfterTackle ()
    {
        yield return new WaitForSeconds(_animation["tackle"].length);

        tileGenerator.startGame = false;
    }

    /// <summary>
    /// The fall distance is measured once. It is covered in 10 equal steps over timeToFall. For
    /// example, y 3 with floor 0 targets -1.45, a 4.45 drop in steps of 0.445.
    /// </summary>
    IEnumerator FallIntoHedges(float timeToFall, bool fallBelow)
    {
        float distanceToFall = myTransform.position.y - (GetCurrentFloor() - 1.45f);

        for (int i = 0; i < 10; ++i)
        {
            myTransform.Translate(0, -distanceToFall / 10, 0);
            yield return new WaitForSeconds(timeToFall / 10);
        }

        // If fallBelow is true, the model is then moved 10 units down inside its offset.
        if (fallBelow)
            modelOffset.localPosition = new Vector3(0, -10, 0);
    }

    /// <summary>
    /// Same 10-step descent as FallIntoHedges, but it lands on the roof floor value.
    /// </summary>
    IEnumerator FallOffHouse(float timeToFall)
    {
        float distanceToFall = myTransform.position.y - GameValues.roofFloor;

        for (int i = 0; i < 10; ++i)
        {
            myTransform.Translate(0, -distanceToFall / 10, 0);
            yield return new WaitForSeconds(timeToFall / 10);
        }
    }

    /// <summary>
    /// Stops the game, then moves the model back along its local z.
    /// </summary>
    IEnumerator PullBackToCenter(float timeToFall, bool resetPos = true)
    {
        tileGenerator.startGame = false;
        Vector3 posBeforePull = modelOffset.position;

        float shift = 0;
        // The axis is the one the player is heading along. The offset from the tile centre plus 1
        // is doubled, and that distance is applied over 10 steps back along local z.
        if (Mathf.Abs(moveDirection.x) == 1)
            shift = Mathf.Abs(modelOffset.position.x - tileGenerator.currentTileCenter.x) + 1f;
        else
            shift = Mathf.Abs(modelOffset.position.z - tileGenerator.currentTileCenter.z) + 1f;

        // For example, an offset of 2 from the centre gives (2 + 1) × 2 = 6, moved in steps of
        // 0.6.
        shift *= 2;

        for (int i = 0; i < 10; ++i)
        {
            modelOffset.Translate(0, 0, -shift / 10);
            yield return new WaitForSeconds(timeToFall / 10);
        }

        // When resetPos is true, the model returns to where it was before the pull.
        if (resetPos)
            modelOffset.position = posBeforePull;
    }

    /// <summary>
    /// Moves targetShift from its current value to direction × 1.5 in 10 steps. From 0.5 with
    /// direction -1, the shift is -2 in steps of -0.2, ending at -1.5.
    /// </summary>
    IEnumerator HedgeDeathShift (float direction, float animationTime)
    {
        float distanceToFall = myTransform.position.y - GameValues.roadYardFloor;

        float shift = direction * 1.5f - targetShift;

        for (int i = 0; i < 10; ++i)
        {
            targetShift += shift / 10;
            yield return new WaitForSeconds(animationTime / 10);
        }
    }

    IEnumerator PlaySoundDelayed (AudioClip sound, float timeToWait, SoundManager.SoundType soundType)
    {
        yield return new WaitForSeconds(timeToWait);
        soundManager.PlaySoundNoSource(sound, soundManager.GetSoundVol(), soundType, 1f, 0f);
    }

    /// <summary>
    /// The offset depends on the current streaker, with -0.23 as the default, and is scaled by the
    /// head joint's x scale. For example, SkinnyGuy at scale 2 gives -0.36.
    /// </summary>
    float GetHeadBraOffset ()
    {
        float offset;
        if (currStreaker == "HotBlondeStreaker")
            offset = -.13f;
        else if (currStreaker == "SkinnyGuy")
            offset = -.18f;
        else if (currStreaker == "AsianStreaker")
            offset = -.33f;
        else if (currStreaker == "AfroStreaker")
            offset = -.46f;
        else if (currStreaker == "MailManStreaker")
            offset = -.26f;
        else
            offset = -.23f;

        return offset * headJoint.localScale.x;
    }

    /// <summary>
    /// Which side counts as right depends on the heading. Moving along +x, right means lower z than
    /// the tile centre. The last branch covers -z and any other direction.
    /// </summary>
    private bool OnRightSide()
    {
        bool onRightSide = false;
            
        if (moveDirection.x == 1) onRightSide = myTransform.position.z < tileGenerator.currentTileCenter.z;            
        else if (moveDirection.x == -1) onRightSide = myTransform.position.z > tileGenerator.currentTileCenter.z;
        else if (moveDirection.z == 1) onRightSide = myTransform.position.x > tileGenerator.currentTileCenter.x;
        else onRightSide = myTransform.position.x < tileGenerator.currentTileCenter.x;

        return onRightSide;
    }

    /// <summary>
    /// Stops each loop and nulls every field. Nothing is returned to the sound manager here, and a
    /// later ResumeLoopingSounds has nothing to play.
    /// </summary>
    private void ResetLoopingSounds()
    {
        if (tricycleLoop)
            tricycleLoop.Stop();
        tricycleLoop = null;

        if (vacuumLoop)
            vacuumLoop.Stop();
        vacuumLoop = null;

        if (skateboardLoop)
            skateboardLoop.Stop();
        skateboardLoop = null;

        if (beehiveLoop)
            beehiveLoop.Stop();
        beehiveLoop = null;

        if (buttFireLoop)
            buttFireLoop.Stop();
        buttFireLoop = null;

        if (mowerLoop)
            mowerLoop.Stop();
        mowerLoop = null;
    }

    /// <summary>
    /// Pauses without clearing the fields, so ResumeLoopingSounds can restart the same loops.
    /// </summary>
    public void PauseLoopingSounds()
    {
        if (tricycleLoop)
            tricycleLoop.Pause();

        if (vacuumLoop)
            vacuumLoop.Pause();

        if (skateboardLoop)
            skateboardLoop.Pause();

        if (beehiveLoop)
            beehiveLoop.Pause();

        if (buttFireLoop)
            buttFireLoop.Pause();

        if (mowerLoop)
            mowerLoop.Pause();
    }

    /// <summary>
    /// Plays only the loops that still exist. Any loop cleared by ResetLoopingSounds or destroyed
    /// stays silent.
    /// </summary>
    public void ResumeLoopingSounds()
    {
        if (tricycleLoop)
            tricycleLoop.Play();

        if (vacuumLoop)
            vacuumLoop.Play();

        if (skateboardLoop)
            skateboardLoop.Play();

        if (beehiveLoop)
        {
            UtilScript.Log("Playing beehive!");
            beehiveLoop.Play();
        }

        if (buttFireLoop)
            buttFireLoop.Play();

        if (mowerLoop)
            mowerLoop.Play();
    }

    /// <summary>
    /// Moves the four butt emitters to layer 11 for 2 seconds, then puts them on layer 12.
    /// </summary>
    IEnumerator HideParticleEmitters()
    {
        buttFire.gameObject.layer = 11;
        buttFireSmoke.gameObject.layer = 11;
        buttSmoke.gameObject.layer = 11;
        buttSparks.gameObject.layer = 11;

        yield return new WaitForSeconds(2f);

        buttFire.gameObject.layer = 12;
        buttFireSmoke.gameObject.layer = 12;
        buttSmoke.gameObject.layer = 12;
        buttSparks.gameObject.layer = 12;
    }
}
