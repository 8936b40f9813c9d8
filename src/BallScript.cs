/*
 * Drives one ball during a shot. Unity collision callbacks damage blocks and spawn pooled hit
 * effects. Trigger callbacks apply pickups that split the ball, arm a bounce, double its damage,
 * sweep a row or column, collect a gem or remove the ball. A ball that touches the bottom is
 * tweened to the x where the first ball of the shot landed. CompleteNomal then lowers the shared
 * countBallLeft and calls the controller's DoneShot once it reaches zero. Per-shot flags live on
 * the ball, are cleared by ResetProperties at landing, and EnableBall prepares a pooled or new
 * ball before it flies.
 */
using UnityEngine;

public class BallScript : MonoBehaviour
{
    /// <summary>
    /// Set through EnableBall for balls spawned by a split, and a clone never splits again on a
    /// "-1" trigger.
    /// </summary>
    private bool isClone;

    public Rigidbody2D rigid;
    public CircleCollider2D circle;

    public SpriteRenderer spr;
    public TrailRenderer trail;

    /// <summary>
    /// Armed by a "-2" trigger, so that the next bottom contact only clears it and the ball is not
    /// collected on that touch.
    /// </summary>
    private bool isReflect;
    /// <summary>
    /// Stays true after isReflect is cleared, so a ball gets one reflect per shot until
    /// ResetProperties runs.
    /// </summary>
    private bool isReflected;
    private bool isDoubleDame;

    /// <summary>
    /// Marks a five ball: blocks take 5 instead of 1, and landing removes 5 from countBallLeft,
    /// matching the 5 added when such a ball splits.
    /// </summary>
    private bool is5Dame;
    /// <summary>
    /// Holds the concatenated parent names of "-1" items this ball has already split on. It is
    /// checked by substring, so the same item splits this ball only once.
    /// </summary>
    private string str2Ball = string.Empty;

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.name == "Bot")
        {
            if (isReflect)
            {
                isReflect = false;
            }
            else
            {
                // The first ball to land this shot fixes PosBall, and every later ball is tweened
                // to that x.
                if (!StaticScript.instance.isFirstBallCollision)
                {
                    StaticScript.instance.isFirstBallCollision = true;
                    StaticScript.instance.PosBall = transform.position.x;
                }
                // The collider goes off and velocity is zeroed so that physics and further
                // collisions do not act during the tween. CompleteNomal runs on this ball when the
                // 0.3 s move ends.
                circle.enabled = false;
                rigid.velocity = Vector2.zero;
                iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(StaticScript.instance.PosBall, -4.44f), "time", 0.3f, "oncomplete", "CompleteNomal", "oncompletetarget", gameObject));
            }
        }
        if (collision.gameObject.tag == "Block")
        {
            StaticScript.instance.AddSound(0);
            StaticScript.instance.controller.CheckCollision();

            collision.gameObject.GetComponent<Animator>().SetTrigger("isActive");

            // Damage is 1, or 5 for a five ball, and is then doubled after a "-3" pickup, so a
            // doubled five ball deals 10.
            int damage = 1;
            if (is5Dame)
            {
                damage = 5;
            }
            if (isDoubleDame)
            {
                damage = 2 * damage;
            }
            collision.transform.GetComponent<BlockScript>().UpdateBlock(damage);
            // The first contact point sets the orientation of the hit effect.
            CreateEffectCollisionBlock(collision.contacts[0].point);
        }
        if (collision.gameObject.name.Equals("Top"))
        {
            collision.gameObject.GetComponent<Animator>().SetTrigger("isActive");
        }
        if (collision.gameObject.name == "Left")
        {
            // Shows a wall effect at the left edge at the ball's height, reusing one from its pool
            // when one is parked there.
            if (StaticScript.instance.objPoolBorderLeft.childCount > 0)
            {
                GameObject obj = StaticScript.instance.objPoolBorderLeft.GetChild(0).gameObject;
                obj.transform.parent = StaticScript.instance.PoolAll;
                obj.transform.position = new Vector3(-3.57f, transform.position.y);
                obj.SetActive(true);
            }
            else
            {
                Instantiate(StaticScript.instance.prefEffLeftRight, new Vector3(-3.57f, transform.position.y),
                    Quaternion.identity, StaticScript.instance.PoolAll);
            }
        }
        if (collision.gameObject.name == "Right")
        {
            if (StaticScript.instance.objPoolBorderRight.childCount > 0)
            {
                GameObject obj = StaticScript.instance.objPoolBorderRight.GetChild(0).gameObject;
                obj.transform.parent = StaticScript.instance.PoolAll;
                obj.transform.position = new Vector3(3.57f, transform.position.y);
                obj.SetActive(true);
            }
            else
            {
                GameObject obj = Instantiate(StaticScript.instance.prefEffLeftRight, new Vector3(3.57f, transform.position.y),
                    Quaternion.identity, StaticScript.instance.PoolAll);
                // Only a newly instantiated right effect is rotated here, turning the shared
                // left-right prefab by 180 degrees.
                obj.transform.localEulerAngles = new Vector3(0, 0, 180);
            }
        }
    }

    /// <summary>
    /// Counts this ball as landed by taking 1 off countBallLeft, or 5 for a five ball to balance
    /// the 5 added per split clone. At zero or below, DoneShot ends the turn, and ResetProperties
    /// then clears the per-shot state so the ball can be reused.
    /// </summary>
    private void CompleteNomal()
    {
        if (!is5Dame)
        {
            StaticScript.instance.countBallLeft -= 1;
        }
        else
        {
            StaticScript.instance.countBallLeft -= 5;
        }
        if (StaticScript.instance.countBallLeft <= 0)
        {
            StaticScript.instance.controller.DoneShot();
        }
        ResetProperties();
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Split pickup. Both the original name and the renamed "-1EAT" pass, so the item keeps
        // working for other balls after its first use.
        if (collision.name.Equals("-1") || collision.name.Equals("-1EAT"))
        {
            if (!str2Ball.Contains(collision.transform.parent.name) && !isClone)
            {
                if(!(collision.name.Equals("-1EAT")))
                {
                    collision.name = "-1EAT";
                }
               
                StaticScript.instance.AddSound(5);
                collision.GetComponent<Animator>().SetTrigger("isActive");
                rigid.velocity = Vector2.zero;
                str2Ball = str2Ball + collision.transform.parent.name;
                spr.sprite = StaticScript.instance.sprBall[3];
                trail.enabled = false;
                // Two distinct x values between -1.5 and 1.5 share a y between 0.25 and 1, which
                // gives two upward directions, each normalised and scaled to speed 10. For x1 =
                // 0.5 and y = 0.5, the clone leaves at (7.07, 7.07), while this ball takes the x2
                // direction.
                float x1 = UnityEngine.Random.Range(-1.5f, 1.5f);
                float x2 = UnityEngine.Random.Range(-1.5f, 1.5f);
                while (x1 == x2)
                {
                    x2 = UnityEngine.Random.Range(-1.5f, 1.5f);
                }
                float y = UnityEngine.Random.Range(0.25f, 1.0f);

                Vector2 vet = new Vector2(x1, y).normalized;
                Vector2 vet2 = new Vector2(x2, y).normalized;

                // The new ball inherits is5Dame, so the count grows by exactly what its landing
                // will later subtract.
                if (is5Dame)
                {
                    StaticScript.instance.countBallLeft += 5;
                }
                else
                {
                    StaticScript.instance.countBallLeft += 1;
                }

                // A parked ball is taken from objPoolBall before a new prefab is instantiated, and
                // either way EnableBall prepares it as a clone.
                if (StaticScript.instance.objPoolBall.childCount > 0)
                {
                    Transform trans = StaticScript.instance.objPoolBall.GetChild(0);
                    trans.parent = StaticScript.instance.objRootBall;
                    trans.position = transform.position;
                    trans.GetComponent<BallScript>().EnableBall(3, true, is5Dame);
                    trans.gameObject.SetActive(true);
                    trans.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    trans.GetComponent<Rigidbody2D>().velocity = vet * 10.0f;
                }
                else
                {
                    var clone = Instantiate(StaticScript.instance.controller.prefBall, transform.position,
                    Quaternion.identity, StaticScript.instance.objRootBall);
                    clone.GetComponent<BallScript>().EnableBall(3, true, is5Dame);
                    clone.GetComponent<Rigidbody2D>().velocity = Vector2.zero;
                    clone.GetComponent<Rigidbody2D>().velocity = vet * 10.0f;
                }

                StaticScript.instance.controller.CheckCollision();
                rigid.velocity = vet2 * 10.0f;
            }
        }
        if (collision.name.Equals("-2") || collision.name.Equals("-2EAT"))
        {
            if (!(collision.name.Equals("-2EAT")))
            {
                collision.name = "-2EAT";
            }
            // Only the first "-2" per shot arms the reflect, swaps the sprite and turns the trail
            // off.
            if (!isReflected)
            {
                StaticScript.instance.AddSound(5);
                collision.GetComponent<Animator>().SetTrigger("isActive");
                isReflected = true;
                isReflect = true;
                spr.sprite = StaticScript.instance.sprBall[1];
                trail.enabled = false;
            }
        }
        if (collision.name.Equals("-3") || collision.name.Equals("-3EAT"))
        {
           
            if (!(collision.name.Contains("-3EAT")))
            {
                collision.name = "-3EAT";
            }
            // Repeated "-3" pickups do not stack, so damage is doubled once until ResetProperties.
            if (!isDoubleDame)
            {
                StaticScript.instance.AddSound(5);
                collision.GetComponent<Animator>().SetTrigger("isActive");
                isDoubleDame = true;
                spr.sprite = StaticScript.instance.sprBall[2];
                trail.enabled = true;
            }
        }
        if (collision.name.Equals("-4") || collision.name.Equals("-4EAT"))
        {
            if (!(collision.name.Equals("-4EAT")))
            {
                collision.name = "-4EAT";
            }
            StaticScript.instance.AddSound(5);
            collision.GetComponent<Animator>().SetTrigger("isActive");
            // Row sweep: a pooled horizontal effect appears at the item. Rays cast 10 units left
            // and right from the ball then damage every collider whose name contains "Block" by 1,
            // or 5 for a five ball, and the "-3" doubling does not apply.
            if (StaticScript.instance.objPoolHorItem.childCount > 0)
            {
                GameObject obj = StaticScript.instance.objPoolHorItem.GetChild(0).gameObject;
                obj.transform.parent = StaticScript.instance.PoolAll;
                obj.transform.position = collision.transform.position;
                obj.SetActive(true);
            }
            else
            {
                Instantiate(StaticScript.instance.prefHorVer, collision.transform.position,
                    Quaternion.identity, StaticScript.instance.PoolAll);
            }
            RaycastHit2D[] array = Physics2D.RaycastAll(transform.position, Vector2.left, 10.0f);
            RaycastHit2D[] array2 = Physics2D.RaycastAll(transform.position, Vector2.right, 10.0f);
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].collider.name.Contains("Block"))
                {
                    if (!is5Dame)
                    {
                        array[i].collider.GetComponent<BlockScript>().UpdateBlock(1);
                    }
                    else
                    {
                        array[i].collider.GetComponent<BlockScript>().UpdateBlock(5);
                    }
                }
            }
            for (int j = 0; j < array2.Length; j++)
            {
                if (array2[j].collider.name.Contains("Block"))
                {
                    if (!is5Dame)
                    {
                        array2[j].collider.GetComponent<BlockScript>().UpdateBlock(1);
                    }
                    else
                    {
                        array2[j].collider.GetComponent<BlockScript>().UpdateBlock(5);
                    }
                }
            }
        }
        if (collision.name.Equals("-5") || collision.name.Equals("-5EAT"))
        {
            if (!(collision.name.Equals("-5EAT")))
            {
                collision.name = "-5EAT";
            }
            StaticScript.instance.AddSound(5);
            collision.GetComponent<Animator>().SetTrigger("isActive");
            // The column sweep mirrors the row sweep with rays up and down, and a newly created
            // effect is turned 90 degrees to stand vertical.
            if (StaticScript.instance.objPoolVerItem.childCount > 0)
            {
                GameObject obj = StaticScript.instance.objPoolVerItem.GetChild(0).gameObject;
                obj.transform.parent = StaticScript.instance.PoolAll;
                obj.transform.position = collision.transform.position;
                obj.SetActive(true);
            }
            else
            {
                GameObject obj = Instantiate(StaticScript.instance.prefHorVer, collision.transform.position,
                Quaternion.identity, StaticScript.instance.PoolAll);
                obj.transform.localEulerAngles = new Vector3(0, 0, 90);
            }
            RaycastHit2D[] array = Physics2D.RaycastAll(transform.position, Vector2.up, 10.0f);
            RaycastHit2D[] array2 = Physics2D.RaycastAll(transform.position, Vector2.down, 10.0f);
            for (int i = 0; i < array.Length; i++)
            {
                if (array[i].collider.name.Contains("Block"))
                {
                    if (!is5Dame)
                    {
                        array[i].collider.GetComponent<BlockScript>().UpdateBlock(1);
                    }
                    else
                    {
                        array[i].collider.GetComponent<BlockScript>().UpdateBlock(5);
                    }
                }
            }
            for (int j = 0; j < array2.Length; j++)
            {
                if (array2[j].collider.name.Contains("Block"))
                {
                    if (!is5Dame)
                    {
                        array2[j].collider.GetComponent<BlockScript>().UpdateBlock(1);
                    }
                    else
                    {
                        array2[j].collider.GetComponent<BlockScript>().UpdateBlock(5);
                    }
                }
            }
        }
        // Gem pickup: the item is deactivated and parented back to objPoolItem instead of being
        // renamed, so it cannot trigger again while inactive.
        if (collision.name.Equals("-7"))
        {
            StaticScript.instance.AddSound(4);
            StaticScript.instance.countGem += 1;
            collision.gameObject.SetActive(false);
            collision.transform.parent = StaticScript.instance.objPoolItem;
            StaticScript.instance.controller.UpdateText();
        }
        if (collision.name.Equals("-8") || collision.name.Equals("-8EAT"))
        {
            if (!(collision.name.Equals("-8EAT")))
            {
                collision.name = "-8EAT";
            }
            StaticScript.instance.AddSound(5);
            collision.GetComponent<Animator>().SetTrigger("isActive");
            // The ball is removed from the round at once with no tween, but still counts as landed
            // through CompleteNomal. It is turned off first, because when it is the last ball
            // CompleteNomal ends the turn, and DoneShot turns the first ball back on for the next shot.
            circle.enabled = false;
            gameObject.SetActive(false);
            CompleteNomal();
        }
        // A Tornado sends the ball to the landing spot as a bottom hit does. It does not set
        // PosBall, so it uses whatever x is already stored there.
        if (collision.name.Contains("Tornado"))
        {
            circle.enabled = false;
            rigid.velocity = Vector2.zero;
            iTween.MoveTo(gameObject, iTween.Hash("position", new Vector3(StaticScript.instance.PosBall, -4.44f), 
                    "time", 0.3f, "oncomplete", "CompleteNomal", "oncompletetarget", gameObject));
        }
    }

    private void ResetProperties()
    {
        // Returns every per-shot flag to its default, with sprite 0 and no trail. It runs from
        // CompleteNomal after the count is updated.
        isReflect = false;
        isReflected = false;
        isClone = false;
        isDoubleDame = false;
        str2Ball = string.Empty;
        spr.sprite = StaticScript.instance.sprBall[0];
        trail.enabled = false;
        is5Dame = false;
    }

    /// <summary>
    /// Turns the collider back on, restores the base sprite with no trail, and takes the clone and
    /// five flags from the arguments. The other flags are left untouched and rely on
    /// ResetProperties having run at the last landing.
    /// </summary>
    public void EnableBall(int typeBall, bool clone = false, bool dame = false)
    {
        spr.sprite = StaticScript.instance.sprBall[0];
        isClone = clone;
        circle.enabled = true;
        trail.enabled = false;
        is5Dame = dame;
    }

    /// <summary>
    /// Marks the ball as a five ball until ResetProperties clears it.
    /// </summary>
    public void IsBall5Dame()
    {
        is5Dame = true;
    }

    /// <summary>
    /// Picks the hit effect's rotation from where the contact lies relative to the ball centre. A
    /// mostly horizontal offset gives 90 degrees to the right or -90 to the left, a contact above
    /// gives 180, and otherwise 0. For an offset of (0.3, 0.1), |x| is larger and x &gt; 0, so the
    /// rotation is 90.
    /// </summary>
    private void CreateEffectCollisionBlock(Vector2 pos)
    {
        Vector3 rot = Vector3.zero;
        float x = pos.x - transform.position.x;
        float y = pos.y - transform.position.y;
        if (Mathf.Abs(x) > Mathf.Abs(y))
        {
            if (x > 0.0f)
            {
                rot = new Vector3(0, 0, 90.0f);
            }
            else
            {
                rot = new Vector3(0, 0, -90.0f);
            }
        }
        else if (y > 0.0f)
        {
            rot = new Vector3(0, 0, 180.0f);
        }
        if (StaticScript.instance.objPoolEffCollisionBlock.childCount > 0)
        {
            GameObject obj = StaticScript.instance.objPoolEffCollisionBlock.GetChild(0).gameObject;
            obj.transform.parent = StaticScript.instance.PoolAll;
            obj.transform.position = transform.position;
            obj.transform.eulerAngles = rot;
            // The particle start colour follows the current sprite, which the "-2", "-3" and "-1"
            // pickups set to entries 1, 2 and 3. Any other sprite keeps white.
            Color colBall = new Color(1, 1, 1, 1);
            if (GetComponent<SpriteRenderer>().sprite == StaticScript.instance.sprBall[1])
            {
                colBall = new Color(0.439f, 0.569f, 0.035f, 1);
            }
            else if (GetComponent<SpriteRenderer>().sprite == StaticScript.instance.sprBall[2])
            {
                colBall = new Color(0.91f, 0.129f, 0.129f, 1);
            }
            else if (GetComponent<SpriteRenderer>().sprite == StaticScript.instance.sprBall[3])
            {
                colBall = new Color(0.729f, 0.282f, 0.913f, 1);
            }
            var main = obj.GetComponent<ParticleSystem>().main;
            main.startColor = colBall;
            obj.SetActive(true);
        }
        else
        {
            GameObject obj = Instantiate(StaticScript.instance.prefEffCollisionBlock, transform.position,
                Quaternion.identity, StaticScript.instance.PoolAll);
            obj.transform.eulerAngles = rot;

            Color colBall = new Color(1, 1, 1, 1);
            if (GetComponent<SpriteRenderer>().sprite == StaticScript.instance.sprBall[1])
            {
                colBall = new Color(0.439f, 0.569f, 0.035f, 1);
            }
            else if (GetComponent<SpriteRenderer>().sprite == StaticScript.instance.sprBall[2])
            {
                colBall = new Color(0.91f, 0.129f, 0.129f, 1);
            }
            else if (GetComponent<SpriteRenderer>().sprite == StaticScript.instance.sprBall[3])
            {
                colBall = new Color(0.729f, 0.282f, 0.913f, 1);
            }

            var main = obj.GetComponent<ParticleSystem>().main;
            main.startColor = colBall;
        }
    }

    /// <summary>
    /// Restores the base sprite only and leaves every flag as it is.
    /// </summary>
    public void UpdateSpriteBall()
    {
        spr.sprite = StaticScript.instance.sprBall[0];
    }
}
