// Stand-in for EZ GUI's SpriteText (a text mesh): it keeps its text and colour; nothing is drawn. Written for this project.
// Like EZ GUI's text it renders through a MeshRenderer on its object (callers switch `renderer.enabled`).
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
    public string text = "";
    public Color color = Color.white;

    public string Text { get { return text; } set { text = value ?? ""; } }
    public Color Color { get { return color; } set { color = value; } }
    public void SetColor(Color c) { color = c; }
}
