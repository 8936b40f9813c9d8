/*
 * Deactivates or destroys the object this component is attached to.
 */
using UnityEngine;

public class EndAnimationScript : MonoBehaviour
{
	void EndDisable()
	{
		gameObject.SetActive(false);
	}

	void EndDestroy()
	{
		Destroy(gameObject);
	}
}
