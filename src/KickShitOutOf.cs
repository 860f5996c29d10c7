using UnityEngine;

/// <summary>
/// Knocks an object away along the player's movement on contact.
/// </summary>
public class KickShitOutOf : MonoBehaviour {
	
	PlayerController player;
	
	void Start()
	{
		player = PlayerController.GetInstance;
	}
	
	void OnCollisionEnter( Collision hit )
	{
		//we've been hit by the player
		if(hit.gameObject.CompareTag("Player"))
		{
			
			//move into physics
			if(rigidbody.isKinematic)
			{
				rigidbody.isKinematic = false;
				rigidbody.useGravity = true;
			}
			
			//get player's movement
			Vector3 movement = player.moveDirection;
			
			//send us away
			movement *= 50;
			movement.y += 15;
			
			//move us sideways if we were pushed on a single axis
			if(movement.x == 0)
			{
				if(Random.value > 0.5f)
					movement.x = 35 * Random.value;
				else
					movement.x = -35 * Random.value;
			}
			else if(movement.z == 0)
			{
				if(Random.value > 0.5f)
					movement.z = 35 * Random.value;
				else
					movement.z = -35 * Random.value;
			}
			
			rigidbody.AddForce( movement );
			
		}
	}
}
