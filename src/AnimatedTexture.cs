/*
 * Animates a sprite sheet by moving the renderer material's main texture offset across a grid of
 * _uvTieX by _uvTieY frames at _fps frames per second, with a random start frame for each
 * instance.
 */
using UnityEngine;

public class AnimatedTexture : MonoBehaviour {
	
	public int _uvTieX = 1;
	public int _uvTieY = 1;
	public int _fps = 10;
	public int randomUV;
	public int randomUV2;
	
	Vector2 _size;
	int _lastIndex = -1;
	Renderer _myRenderer = null;
	
	void Start() {
		randomUV = Random.Range(1,8);
		randomUV2 = randomUV + 15;
		
		_size = new Vector2(1.0f / _uvTieX, 1.0f / _uvTieY);
		_myRenderer = renderer;
		if(_myRenderer == null)
            this.enabled = false;
	}
	
	void Update() {
		// Frame number wraps over the grid: with a 4x2 grid, _fps 10, 1.3 s and randomUV2 20, (13
		// + 20) % 8 gives frame 1.
		int index = (int)((Time.timeSinceLevelLoad * _fps + randomUV2) % (_uvTieX * _uvTieY));
		// don't update when index doesn't change
		if(index != _lastIndex) {
			// split into horizontal and vertical index
			int uIndex = index % _uvTieX;
			int vIndex = index / _uvTieX;
			
			// Rows count from the top, so row 0 sits at 1 - size.y.
			Vector2 offset = new Vector2(uIndex * _size.x, 1.0f - _size.y - (vIndex * _size.y));
			_myRenderer.material.SetTextureOffset("_MainTex", offset);
			_myRenderer.material.SetTextureScale("_MainTex", _size);
			
			_lastIndex = index;
		}
	}
}
