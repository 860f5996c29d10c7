/*
 * Turns the first touch into swipe gestures forwarded to an InputManager, and reads accelerometer
 * tilt relative to the device pose captured at Start. A touch is a swipe candidate from Began
 * until Moved reports a pause; on Ended its duration, length and direction decide which
 * InputManager calls run. swipeType records the last gesture, 1 to 4, for the debug labels drawn
 * in OnGUI.
 */
using UnityEngine;

public class MobileInput : MonoBehaviour {

	public float 	comfortZone;
	public float	maxSwipeTime;
	public float	minSwipeDist;
	public float	maxStationaryError;
	public float 	startTime;

	public Vector2 startPos;

	private float 	lastMove;

	public bool couldBeSwipe;

	/** COMPONENT DATA **/

	public InputManager i_mgr;

	// Calibration applied to the accelerometer readings
	internal Matrix4x4 calibrationMatrix;
	
	//The swipe type gets changed case a swipe is detected
	public int swipeType = 5;

	public float accCache;
	
	// Use this for initialization
	public void Start () {	

		// Captures the current orientation as the zero pose that getAccelerometer measures
		// against.
		calibrateAccelerometer();
	}
	
	// Update is called once per frame
	public void Update () {		

		float l_gs = getAccelerometer(Input.acceleration);	
		
		// Clamping to ±0.2 then scaling by 5 maps the reading onto ±1; 0.1 becomes 0.5 and 0.3
		// becomes 1.
		l_gs = clamp(l_gs,-0.2f,0.2f);
		 	
		l_gs *= 5.0f;	

		if (Input.touchCount > 0) {

			Touch touch = Input.touches[0];
			RaycastHit hit;
			
			switch (touch.phase) {
			case TouchPhase.Began:
				couldBeSwipe = true;
				this.startPos = touch.position;
				this.startTime = Time.time;
				
				Ray ray = Camera.main.ScreenPointToRay(touch.position);
				hit = new RaycastHit();
				
				break;
			case TouchPhase.Moved:
				// After the first half second, a gap between moves longer than maxStationaryError
				// cancels the swipe.
				if (Time.time - lastMove > maxStationaryError  && Time.time - this.startTime > 0.5f) {
					couldBeSwipe = false;
				}
				lastMove = Time.time;
				break;			
				
			case TouchPhase.Ended:
				
				float swipeTime = Time.time - this.startTime;
				
				Vector2 endPos = touch.position;
				Vector2 travelVect = endPos - this.startPos;
				float travelDist = travelVect.magnitude;
				
				// Vertical and horizontal tests are independent, so travel (120, 90) with
				// minSwipeDist 80 fires both jump and swipeRight.
				if (couldBeSwipe && swipeTime < this.maxSwipeTime && travelDist > this.minSwipeDist) {
					
					if(Mathf.Abs(travelVect.y) > this.minSwipeDist){
						
						if(Mathf.Sign(touch.position.y - this.startPos.y) > 0){
							swipeType = 1;
							i_mgr.jump();
						}
						else{
							swipeType = 2;
							i_mgr.slide();
						}
					}	

					if(Mathf.Abs(travelVect.x) > this.minSwipeDist){
						
						if(Mathf.Sign(touch.position.x - this.startPos.x) > 0){
							swipeType = 3;
							i_mgr.swipeRight();
						}
						else{
							swipeType = 4;
							i_mgr.swipeLeft();
						}
					}					
				}					
				break;
			default:
				break;
			}			
		}
	}

	private void calibrateAccelerometer() {
		Vector3 accel_In = iPhoneInput.acceleration;
		// Inverting the rotation from (0,0,-1) onto the starting reading maps that reading back to
		// (0,0,-1), so its calibrated x is 0.
		Quaternion rotateQuaternion = Quaternion.FromToRotation(new Vector3(0.0f, 0.0f, -1.0f), accel_In);
		Matrix4x4 matrix = Matrix4x4.TRS(Vector3.zero, rotateQuaternion, new Vector3(1.0f, 1.0f, 1.0f));
		calibrationMatrix = matrix.inverse;
	}

	// This function applies the calibration to the accelerometer data
	private float getAccelerometer(Vector3 accelerator)
	{
		Vector3 accel = calibrationMatrix.MultiplyVector(accelerator);
		// Only the calibrated x axis is used as tilt.
		return accel.x;
	}

	void OnGUI() {
		
		GUI.Label(new Rect(1,  20, 200, 20), "Acceleration:" + getAccelerometer(Input.acceleration));	
		GUI.Label(new Rect(1,  40, 200, 20), "Could BE Swipe:"+ couldBeSwipe);	
		GUI.Label(new Rect(1,  80, 200, 20), "Swipe Type:"+ swipeType);
		
		float l_gs = getAccelerometer(Input.acceleration);	
		
		l_gs = clamp(l_gs,-0.2f,0.2f);
		
		l_gs *= 5.0f;
		
		GUI.Label(new Rect(1,  120, 200, 20), "ProperAcceleration:" + l_gs);	
	}
	
	internal float clamp(float val,float min,float max){
		if(val < min){
			return min;
		}
		else if(val > max){
			return max;
		}

		return val;
	}
}
