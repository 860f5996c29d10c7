using UnityEngine;

/// <summary>
/// A sprite control cut from a sheet it shares with other sprites (HUD boxes, the chase meter, the
/// smashing window, the spinner lights, store buttons). Size and input delegates are those of the EZ
/// GUI control it is; renderCamera is the camera it is drawn through.
/// </summary>
public class SpriteSharesSheet : AutoSpriteControlBase {

	public Camera renderCamera;
}
