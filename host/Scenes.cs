// The scene builders: what Unity's scenes held, made in code. "LoadGame" is the loading camera; "Game" is the game.
using UnityEngine;

public static partial class Scenes
{
    /// <summary>The loading camera with InitialLoadScene, its caption and its background.</summary>
    public static void LoadGame()
    {
        var camera = new GameObject("Main Camera") { tag = "MainCamera" };
        camera.AddComponent<Camera>();
        var load = camera.AddComponent<InitialLoadScene>();
        load.loadingText = Child<SpriteText>(camera, "loadingText");
        load.loadingText.Text = "Loading.";
        load.loadImageRenderer = Child<MeshRenderer>(camera, "loadImage");
    }

    static T Child<T>(GameObject parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go.AddComponent<T>();
    }
}
