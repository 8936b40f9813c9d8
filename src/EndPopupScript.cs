/*
 * Scales popup elements from zero up to full size one after another, 0.1 seconds apart, for three
 * layouts: pause, continue and game over. Each hide method sets the same elements back to zero
 * scale, so the next show animates them again. Every path starts at this transform's first child,
 * so the popup hierarchy must match the child indices used here.
 */
using UnityEngine;
using System.Collections;

public class EndPopupScript : MonoBehaviour
{
	IEnumerator PauseShow()
	{
		// Walks two levels: each group under the first child, then each element inside that group.
		for(int i = 0; i < transform.GetChild(0).childCount; i++)
		{
			for(int j = 0; j < transform.GetChild(0).GetChild(i).childCount; j++)
			{
				iTween.ScaleTo(transform.GetChild(0).GetChild(i).GetChild(j).gameObject, iTween.Hash("scale", Vector3.one, 
				"time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
				// The short delay staggers starts, so each 0.5 second ease-out-back tween overlaps
				// the next ones.
				yield return new WaitForSeconds(0.1f);
			}
		}
	}

	IEnumerator ContinueShow()
	{
		iTween.ScaleTo(transform.GetChild(0).GetChild(0).gameObject, iTween.Hash("scale", Vector3.one, 
		"time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
		yield return new WaitForSeconds(0.1f);
		iTween.ScaleTo(transform.GetChild(0).GetChild(1).GetChild(0).gameObject, iTween.Hash("scale", Vector3.one, 
		"time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
		yield return new WaitForSeconds(0.1f);
		// Expects at least three elements under the second child's second child.
		for(int i = 0; i < 3; i++)
		{
			iTween.ScaleTo(transform.GetChild(0).GetChild(1).GetChild(1).GetChild(i).gameObject, iTween.Hash("scale", Vector3.one, 
			"time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.1f);
		}
	}

	IEnumerator GameoverShow()
	{
		for(int i = 0; i < transform.GetChild(0).childCount; i++)
		{
			iTween.ScaleTo(transform.GetChild(0).GetChild(i).gameObject, iTween.Hash("scale", Vector3.one, 
			"time", 0.5f, "easetype", iTween.EaseType.easeOutBack));
			yield return new WaitForSeconds(0.1f);
		}
	}

	void PauseHide()
	{
		for(int i = 0; i < transform.GetChild(0).childCount; i++)
		{
			for(int j = 0; j < transform.GetChild(0).GetChild(i).childCount; j++)
			{
				transform.GetChild(0).GetChild(i).GetChild(j).localScale = Vector3.zero;
			}
		}
	}

	/// <summary>
	/// Uses the same indices as ContinueShow, so both must change together.
	/// </summary>
	void ContinueHide()
	{
		transform.GetChild(0).GetChild(0).localScale = Vector3.zero;
		transform.GetChild(0).GetChild(1).GetChild(0).localScale = Vector3.zero;
		for(int i = 0; i < 3; i++)
			transform.GetChild(0).GetChild(1).GetChild(1).GetChild(i).localScale = Vector3.zero;
	}

	void GameoverHide()
	{
		for(int i = 0; i < transform.GetChild(0).childCount; i++)
		{
			transform.GetChild(0).GetChild(i).localScale = Vector3.zero;
		}
	}

	void EndDisable()
	{
		gameObject.SetActive(false);
	}

	void EndLoading()
	{
		Destroy(gameObject);
	}
}
