/*
 * Each time the object is enabled, deactivates it again once its audio clip's length has elapsed.
 */
using UnityEngine;
using System.Collections;

public class EndSoundScript : MonoBehaviour
{
	private AudioSource audioS;

	void Awake()
	{
		audioS = GetComponent<AudioSource>();
	}

	void OnEnable()
	{
		StartCoroutine(Disable());
	}

	IEnumerator Disable()
	{
		yield return new WaitForSeconds(audioS.clip.length);
		gameObject.SetActive(false);
	}
}
