// The Game scene, the run's part (track, tiles, runner, chaser, in-game HUD): see GameScene.cs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static void Track()
    {
        // The track: the pool's prefabs per tile set (Resources/Tiles, Resources/Accessories; the tutorial's tiles are in the road
        // terrain's set, from which random picks take only terrain, so they are laid by name alone), the gem row, the tutorial's
        // tiles in the order they are laid, and the distance marker.
        var pool = managers.GetComponentInChildren<TilePoolManager>();
        pool.roadPaths = Loaded<Tile>("Tiles/Road");
        pool.roofPaths = Loaded<Tile>("Tiles/Roof");
        pool.yardPaths = Loaded<Tile>("Tiles/Yard");
        pool.roadTerrain = Loaded<Tile>("Tiles/RoadTerrain");
        pool.roadTerrain.AddRange(Loaded<Tile>("Tiles/Tutorial"));
        pool.roofTerrain = Loaded<Tile>("Tiles/RoofTerrain");
        pool.yardTerrain = Loaded<Tile>("Tiles/YardTerrain");
        pool.roadAccessories = Loaded<TileAccessory>("Accessories/Road");
        pool.roofAccessories = Loaded<TileAccessory>("Accessories/Roof");
        pool.yardAccessories = Loaded<TileAccessory>("Accessories/Yard");
        pool.ringGroupPrefab = Resources.Load<RingGroup>("Prefabs/RingGroup");

        var track = managers.GetComponentInChildren<TileGenerator>();
        track.tutorialTiles = new[] { "TutStart", "TutRun", "TutJump", "TutSlide", "TutTurnLeft", "TutTilt", "TutTurnRight", "TutEnd" };
        track.tutorialTriggers = ObjectFinder.mapping[ObjectFinder.ObjectName.Pool];
        track.tombstone = Add<Tombstone>("tombstone", track.gameObject);
        track.tombstone.nameText = Add<SpriteText>("tombstoneName", track.tombstone.gameObject);
        Add<MeshRenderer>("headstone", track.tombstone.gameObject);

        // The runner: the model is what deaths and stumbles move; its joints, blob shadow and fig leaf; the sounds it picks
        // from; the beehive it may wear; and the HUD's "new high score" banner (its text stands in for the missing translation).
        var runner = player.GetComponent<PlayerController>();
        Transform model = runner.playerModel;
        runner.modelOffset = model;
        runner.masterJoint = runner.playerMasterJoint = Obj("masterJoint", model.gameObject).transform;
        runner.headJoint = Obj("headJoint", runner.masterJoint.gameObject).transform;
        runner.headEndJoint = Obj("headEndJoint", runner.headJoint.gameObject).transform;
        runner.playerRenderer = Add<SkinnedMeshRenderer>("streakerMesh", model.gameObject);
        runner.figLeaf = Add<MeshRenderer>("figLeaf", model.gameObject).transform;
        runner.blobShadowProjector = Add<MeshRenderer>("blobShadow", player).transform;
        runner.waterParticle = Add<ParticleSystem>("waterParticle", player);
        Add<ParticleSystem>("firstSplash", runner.waterParticle.gameObject);
        runner.fenceImpact = Clips("Sounds/Impacts/fence1", "Sounds/Impacts/fence2");
        runner.pitImpact = Clips("Sounds/Impacts/pit1");
        runner.carBounceSounds = Clips("Sounds/Impacts/carBounce1");
        runner.beehivePrefab = Resources.Load<Transform>("Prefabs/Beehive");
        runner.highScoreText = Add<SpriteText>("highScoreText", gui);
        runner.highScoreText.Text = "New High Score!";
        runner.highScoreText.gameObject.AddComponent<SpriteTextLocalizer>();

        // The chaser: his animations, mesh, shadow and steps, his faces on the chase meter (on the GUI camera), and the
        // neighbour the intro may startle.
        var chaser = GameObject.Find("Chaser").GetComponent<Chaser>();
        chaser.gameObject.AddComponent<Animation>();
        chaser.myRenderer = Add<SkinnedMeshRenderer>("chaserMesh", chaser.gameObject);
        chaser.masterJoint = chaser.myRenderer.transform;
        chaser.shadowRenderer = Add<MeshRenderer>("blobShadow", chaser.gameObject);
        chaser.blobShadowProjector = chaser.shadowRenderer.transform;
        chaser.footstepSound = Clips("Sounds/Chaser/footstep1");
        chaser.faceGroupPrefab = Resources.Load("Chasers/Male/faceGroup") as GameObject;
        chaser.zombieFaceGroupPrefab = Resources.Load("Chasers/Zombie/faceGroup") as GameObject;
        chaser.faceGroupGnomePrefab = Resources.Load("Chasers/Gnome/faceGroup") as GameObject;
        chaser.gameHud = hud;
        chaser.gameoverScript = hud.gameOverScript;
        chaser.chaseMeter = Add<ChaseMeter>("chaseMeter", gui);
        chaser.chaseMeter.chaser = chaser;
        // The gnome herd that runs in his place when the Fun item says so.
        chaser.gnomeHerdMaster = Add<Animation>("gnomeHerd", chaser.gameObject).transform;
        chaser.gnomeHerdRenderers = new List<Renderer> { Add<SkinnedMeshRenderer>("gnomeHerdMesh", chaser.gnomeHerdMaster.gameObject) };

        // The opening: the chaser's parts it moves, and the camera's pose behind the runner where it hands over to the arm.
        var opening = managers.GetComponentInChildren<OpeningAnimation>();
        hud.openingAnimation = opening;
        opening.gameHud = hud;
        opening.chaserScript = chaser;
        opening.chaser = chaser.transform;
        opening.chaserMasterJoint = chaser.masterJoint;
        opening.chaserShadow = chaser.blobShadowProjector;
        opening.thudSounds = Clips("Sounds/Intro/thud1");
        // The zombie's way from the yard to the door, and his cry there.
        opening.zombieWaypoints = Array.ConvertAll(
            new[] { new Vector3(-3f, -1.5f, -4f), new Vector3(-3f, -1.5f, -10f), new Vector3(0f, -1.5f, -10f) },
            p => { Transform t = Obj("zombieWaypoint", opening.gameObject).transform; t.position = p; return t; });
        opening.zombieBrainsSounds = Clips("Sounds/Intro/brains1");
        opening.cameraArm = GameObject.Find("CameraArm").GetComponent<CameraArm>();
        opening.mainCam = opening.cameraArm.myCamera;
        opening.mainCamPos = Obj("mainCamPos", opening.cameraArm.gameObject).transform;
        opening.mainCamPos.localPosition = new Vector3(0f, 3.5f, -5f);
        opening.mainCamPos.localRotation = Quaternion.Euler(20f, 0f, 0f);
        GameObject neighbour = Obj("fatGuy");
        neighbour.transform.position = new Vector3(8f, -1.5f, 10f);
        neighbour.AddComponent<Animation>();
        neighbour.AddComponent<MeshRenderer>();
        opening.fatGuy = neighbour.AddComponent<FatGuyScript>();
        opening.fatGuy.myCollider = neighbour.AddComponent<BoxCollider>();

        // Pause: the resume countdown's digit and the intro it must not interrupt. The tutorial's messages.
        var pause = managers.GetComponentInChildren<PauseHandler>();
        pause.openingAnimation = opening;
        pause.countdownText = hud.countdownText = Add<MeshRenderer>("countdownText", gui);
        hud.tutorialText = Add<SpriteText>("tutorialText", gui);

        // Game over: the retry and home buttons, which call GameOverScript when tapped, and the new-best stamp.
        GameOverScript over = hud.gameOverScript;
        over.playAgainButtonGroup = Add<UIButton>("gameOverRetryButton", hud.gameOverPanel.gameObject);
        over.playAgainButtonGroup.scriptWithMethodToInvoke = over;
        over.playAgainButtonGroup.methodToInvoke = "Retry";
        var home = Add<UIButton>("gameOverHomeButton", hud.gameOverPanel.gameObject);
        home.scriptWithMethodToInvoke = over;
        home.methodToInvoke = "Home";
        var stamp = Add<SpriteText>("newHighScoreStamp", hud.gameOverPanel.gameObject);
        stamp.Text = "New Best!";
        over.newHighScoreSprite = stamp.gameObject;
    }

    /// <summary>Blank clips (missing art) named after their paths, for the sound arrays the scene held.</summary>
    static AudioClip[] Clips(params string[] paths)
    {
        return Array.ConvertAll(paths, p => Resources.Load<AudioClip>(p));
    }

    static List<T> Loaded<T>(string folder) where T : Component
    {
        var list = new List<T>();
        foreach (UnityEngine.Object o in Resources.LoadAll(folder, typeof(T))) list.Add((T)o);
        return list;
    }
}
