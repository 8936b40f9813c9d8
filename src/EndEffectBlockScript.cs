/*
 * On enable, waits for the attached particle system to finish, then deactivates the object and
 * parks it in a pool.
 */
using UnityEngine;
using System.Collections;

public class EndEffectBlockScript : MonoBehaviour
{
	private ParticleSystem particle;

	void OnEnable()
	{
		particle = GetComponent<ParticleSystem>();
		StartCoroutine(Disable());
	}

	IEnumerator Disable()
	{
		// Polled every half second; a missing system ends the wait at once.
		while(particle != null && particle.IsAlive())
		{
			yield return new WaitForSeconds(0.5f);
		}
		gameObject.SetActive(false);
		// Names containing Collision return to the collision-effect pool.
		if(gameObject.name.Contains("Collision"))
			transform.parent = StaticScript.instance.objPoolEffCollisionBlock;
		else transform.parent = StaticScript.instance.objPoolPrefBlock;
	}
}
