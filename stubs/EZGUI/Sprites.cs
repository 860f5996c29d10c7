// Stand-in for EZ GUI's sprite classes (SpriteRoot, SpriteBase, AutoSpriteBase, SimpleSprite): written for this project from
// how the game calls them, not EZ GUI's code. A sprite keeps its size and its shown state; nothing is drawn. Like EZ GUI's
// sprites it renders through a MeshRenderer on its object.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public abstract class SpriteRoot : MonoBehaviour
{
    public float width;
    public float height;
    /// <summary>When true the sprite takes the size of its art (there is no art here, so the size stays as set).</summary>
    public bool autoResize;

    public virtual void SetSize(float width, float height)
    {
        this.width = width;
        this.height = height;
    }
}

public abstract class SpriteBase : SpriteRoot
{
}

/// <summary>A sprite with several visual states (frames); SetState picks the shown one.</summary>
public abstract class AutoSpriteBase : SpriteBase
{
    protected int stateIndex;

    public virtual void SetState(int index)
    {
        stateIndex = index;
    }
}

public class SimpleSprite : SpriteBase
{
}
