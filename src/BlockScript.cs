/*
 * Keeps a block's health in step with its sprite and number label. Ball hits and sweeps call
 * UpdateBlock, and at zero the block returns to objPoolBlockVuong, shows a pooled break effect and
 * has the controller run CheckCheckPoint.
 */
using UnityEngine;

public class BlockScript : MonoBehaviour
{
    [HideInInspector]
    public int health;
    public UnityEngine.UI.Text txtHealth;
    public SpriteRenderer spr;

    public void EnableBlock(int _health)
    {
        health = _health;
        // The sprite changes every 10 health and cycles through 7, so health 25 gives (24 / 10) %
        // 7 = 2 and health 71 gives 0.
        spr.sprite = StaticScript.instance.sprBlock[((health-1) / 10) % 7];
        txtHealth.text = health.ToString();
    }

    public void UpdateBlock(int _damage)
    {
        health -= _damage;
        if (health <= 0)
        {
            StaticScript.instance.AddSound(2);

            // Clamped so the label shows 0, and (0 - 1) / 10 truncates to 0, which selects sprite
            // 0.
            health = 0;
            transform.parent = StaticScript.instance.objPoolBlockVuong;
            gameObject.SetActive(false);
            CreateEffPrefBlockDestroy();
            StaticScript.instance.controller.CheckCheckPoint();
        }
        spr.sprite = StaticScript.instance.sprBlock[((health - 1) / 10) % 7];
        txtHealth.text = health.ToString();
    }

    private void CreateEffPrefBlockDestroy()
    {

        if (StaticScript.instance.objPoolPrefBlock.childCount > 0)
        {
            GameObject obj = StaticScript.instance.objPoolPrefBlock.GetChild(0).gameObject;
            obj.transform.parent = StaticScript.instance.PoolAll;
            obj.transform.position = transform.position;
            obj.SetActive(true);
        }
        else
        {
            Instantiate(StaticScript.instance.prefParBlockDestroy, transform.position,
            Quaternion.identity, StaticScript.instance.PoolAll);
        }
    }
}
