/*
 * Shows an item sprite and, for type -6, counts one ball pickup before returning the item to its
 * pool.
 */
using UnityEngine;

public class ItemScript : MonoBehaviour
{
	private bool isTrigger;

	public void EnableItem(int typeItem)
	{
		isTrigger = false;
		// Types are negative; the negated value indexes sprItem, so -6 uses entry 6.
		transform.GetChild(0).GetComponent<SpriteRenderer>().sprite = StaticScript.instance.sprItem[-typeItem];
		name = typeItem.ToString();
	}

	void OnTriggerEnter2D(Collider2D collision)
	{
		if(name.Contains("-6") && collision.name.Contains("Ball") && !isTrigger)
		{
			isTrigger = true;
			StaticScript.instance.AddSound(5);
			gameObject.SetActive(false);
			StaticScript.instance.countAddBall++;
			transform.parent = StaticScript.instance.objPoolItem;
		}
	}
}
