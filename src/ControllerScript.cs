/*
 * Runs a ball-launching brick game on a grid of 8 rows by 7 cells built from this object's
 * children. A mouse press, drag and release aim a direction, and the Shot coroutine launches the
 * balls one by one along it. DoneShot ends a turn by resizing the ball set; CreateObject then
 * shifts every row down one step, spawns a random row at the top, checks the bottom row for a
 * block and saves. Shared state lives on StaticScript.instance, whose isEnableTouch, isTouch,
 * isTouched and isSpeedUp flags gate input and mark a running shot. Blocks, items, balls and spin
 * objects are pooled by reparenting them between the grid, objRootBall and the pool transforms,
 * and the grid is kept in PlayerPrefs as a dot-separated string that OnStartGame reads back.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;

/// <summary>
/// Unity sends OnMouseDown, OnMouseDrag and OnMouseUp only to an object with a collider, and the
/// aim line is drawn with the LineRenderer fetched from this same object on each use.
/// </summary>
public class ControllerScript : MonoBehaviour
{
    /// <summary>
    /// Indexed [row][column]. Row 0 is where new rows spawn, and row 7 is the bottom row that
    /// decides game over. Each cell is read only through GetChild(0), so every method assumes a
    /// cell holds at most one child.
    /// </summary>
    GameObject[][] objRoot = null;
    public GameObject prefBall, prefItem, prefBlockVuong, objTouch;
    public Text txtBest, txtTurn, txtGem;
    public GameObject objContinue, objGameOver, objRate, txtSpeedUp;
    public Text txtBall, txtContinueCheckpoint, txtContinueGem;
    public GameObject btnContinue, btnContinueCheckpoint, btnContinueReplay;
    public Text txtOverScore, txtOverBest;
    public Button btnPause;
    public Text txtCheckpoint;
    public GameObject prefSpin, obj;
    /// <summary>
    /// Set by CheckCheckPoint and consumed by the next CreateObject, which saves the checkpoint
    /// only after the new row has been spawned.
    /// </summary>
    bool isCheckpoint = false;

    public GameObject objAds;
    public Text txtAds;
    private void OnEnable()
    {
        // Fills the grid in child order, row by row: children 0 to 6 form row 0, 7 to 13 form row
        // 1, and so on. Child 9 therefore becomes row 1, column 2. The transform needs at least 56
        // children, and the array is rebuilt on every enable.
        int _count = 0;
        objRoot = new GameObject[8][];
        for (int i = 0; i < 8; i++)
        {
            objRoot[i] = new GameObject[7];
            for (int j = 0; j < 7; j++)
            {
                objRoot[i][j] = transform.GetChild(_count).gameObject;
                _count++;
            }
        }
    }

    /// <summary>
    /// posMouseDown is the press point in world space. dir is the launch direction; it is set while
    /// dragging, kept until release, and read by Shot for every ball.
    /// </summary>
    Vector2 posMouseDown;
    Vector3 dir;

    /// <summary>
    /// Aiming starts only when touch is enabled, the game is ready for a shot (isTouch) and no aim
    /// is already in progress (isTouched). Clearing isTouch here blocks a second aim until the turn
    /// ends, and the pause button stays disabled for that time.
    /// </summary>
    private void OnMouseDown()
    {
        if (StaticScript.instance.isEnableTouch)
        {
            if (StaticScript.instance.isTouch)
            {
                if (!StaticScript.instance.isTouched)
                {
                    btnPause.interactable = false;
                    StaticScript.instance.isTouch = false;
                    StaticScript.instance.isTouched = true;
                    // ScreenToWorldPoint returns a Vector3; assigning it to a Vector2 drops z.
                    // Both line ends are set to the press point so the line starts with zero
                    // length.
                    posMouseDown = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                    GetComponent<LineRenderer>().SetPosition(0, posMouseDown);
                    GetComponent<LineRenderer>().SetPosition(1, posMouseDown);
                    objTouch.transform.position = posMouseDown;
                    objTouch.SetActive(true);
                    // The aim indicator is placed at the launch spot (PosBall, -4.44), the same
                    // spot where DoneShot and OnStartGame place the balls.
                    obj.transform.position = new Vector2(StaticScript.instance.PosBall, -4.44f);
                }
            }
        }
    }

    /// <summary>
    /// Works like a slingshot: dir is the press point minus the current point, so pulling down aims
    /// up. Example: press at (0,0), drag to (1,-2), dir = (-1,2) normalized = (-0.447, 0.894),
    /// which is up and to the left.
    /// </summary>
    private void OnMouseDrag()
    {
        if (!StaticScript.instance.isTouch)
        {
            if (StaticScript.instance.isTouched)
            {
                Vector2 posMouseDrag = Camera.main.ScreenToWorldPoint(Input.mousePosition);
                GetComponent<LineRenderer>().SetPosition(1, posMouseDrag);
                dir.x = posMouseDown.x - posMouseDrag.x;
                dir.y = posMouseDown.y - posMouseDrag.y;
                dir = dir.normalized;
                // Only an upward direction shows the indicator. A downward pull hides it, and
                // OnMouseUp then cancels the shot.
                if (dir.y > 0)
                {
                    // Keeps the shot from going almost horizontal. The vector is not normalized
                    // again after the clamp.
                    if (dir.y < 0.15f)
                    {
                        dir.y = 0.15f;
                    }
                    // Atan2 gives the angle from the +x axis; dir (0,1) gives 90 degrees, so the
                    // indicator points straight up.
                    float rotZ = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
                    obj.transform.localRotation = Quaternion.AngleAxis(rotZ, Vector3.forward);
                    obj.SetActive(true);
                }
                else
                {
                    obj.SetActive(false);
                }
            }
        }
        // This runs whatever the touch flags are. isSpeedUp is true only between Shot and
        // DoneShot, so holding the mouse during a shot runs the game at double speed, and
        // OnMouseUp sets it back to 1.
        if (StaticScript.instance.isSpeedUp)
        {
            Time.timeScale = 2;
        }
    }

    /// <summary>
    /// Release either launches, when dir points up, or hands aiming back to the player. In both
    /// cases the indicator is hidden and the line collapses to the origin.
    /// </summary>
    private void OnMouseUp()
    {
        if (StaticScript.instance.isTouched)
        {
            StaticScript.instance.isTouched = false;
            objTouch.SetActive(false);
            if (dir.y > 0)
            {
                if (dir.y < 0.15f)
                {
                    dir.y = 0.15f;
                }
                StartCoroutine(Shot());
            }
            else
            {
                // Cancelled aim: the pause button and isTouch are restored so a new press can
                // start another aim in the same turn.
                btnPause.interactable = true;
                StaticScript.instance.isTouch = true;
            }
            obj.SetActive(false);
            GetComponent<LineRenderer>().SetPosition(0, Vector2.zero);
            GetComponent<LineRenderer>().SetPosition(1, Vector2.zero);
        }
        if (StaticScript.instance.isSpeedUp)
        {
            Time.timeScale = 1;
        }
    }

    /// <summary>
    /// Launches balls in objRootBall child order, one every 0.1 s. WaitForSeconds uses scaled time,
    /// so at timeScale 2 the gap is halved. For each ball the collider is enabled, the next ball is
    /// made visible at the launch spot, and velocity is set to dir * 10. isSpeedUp stays true until
    /// DoneShot clears it.
    /// </summary>
    System.Collections.IEnumerator Shot()
    {
        StaticScript.instance.isSpeedUp = true;
        txtSpeedUp.SetActive(true);
        if (!StaticScript.instance.isActive5Dame)
        {
            for (int i = 0; i < StaticScript.instance.countBall; i++)
            {
                StaticScript.instance.objRootBall.GetChild(i).GetComponent<CircleCollider2D>().enabled = true;
                if (i < StaticScript.instance.countBall - 1)
                {
                    StaticScript.instance.objRootBall.GetChild(i + 1).gameObject.SetActive(true);
                }
                StaticScript.instance.objRootBall.GetChild(i).GetComponent<Rigidbody2D>().velocity = dir * 10;
                if (i == StaticScript.instance.countBall - 1)
                {
                    // txtBall shows how many balls are left to launch. With countBall 3 it reads
                    // 2, then 1, then empty.
                    txtBall.text = string.Empty;
                }
                else
                {
                    txtBall.text = (StaticScript.instance.countBall - i - 1).ToString();
                }
                yield return new WaitForSeconds(0.1f);
            }
        }
        else
        {
            // In this mode only countBall / 5 balls are marked with IsBall5Dame, and the remainder
            // _le is launched as normal balls. Example: countBall 12 gives _count 2 and _le 2, so
            // four balls fly. The counter reads 7, then 2, then 1, then empty. With countBall
            // below 5, _count is 0 and every ball is launched by the remainder loop.
            int _count = StaticScript.instance.countBall / 5;
            int _le = StaticScript.instance.countBall % 5;
            for (int i = 0; i < _count; i++)
            {
                StaticScript.instance.objRootBall.GetChild(i).GetComponent<CircleCollider2D>().enabled = true;
                StaticScript.instance.objRootBall.GetChild(i).GetComponent<BallScript>().IsBall5Dame();
                // The next child is shown when another ball follows, either in this loop or in the
                // remainder loop below.
                if (i < _count - 1 || _le > 0)
                {
                    StaticScript.instance.objRootBall.GetChild(i + 1).gameObject.SetActive(true);
                }
                StaticScript.instance.objRootBall.GetChild(i).GetComponent<Rigidbody2D>().velocity = dir * 10;
                if (i == _count - 1 && _le == 0)
                {
                    txtBall.text = string.Empty;
                }
                else
                {
                    txtBall.text = (StaticScript.instance.countBall - (i + 1) * 5).ToString();
                }
                yield return new WaitForSeconds(0.1f);
            }
            if (_le > 0)
            {
                for (int i = _count; i < _count + _le; i++)
                {
                    StaticScript.instance.objRootBall.GetChild(i).GetComponent<CircleCollider2D>().enabled = true;
                    if (i < _count + _le - 1)
                    {
                        StaticScript.instance.objRootBall.GetChild(i + 1).gameObject.SetActive(true);
                    }
                    StaticScript.instance.objRootBall.GetChild(i).GetComponent<Rigidbody2D>().velocity = dir * 10;
                    if (i == _count + _le - 1)
                    {
                        txtBall.text = string.Empty;
                    }
                    else
                    {
                        txtBall.text = (StaticScript.instance.countBall - (_count * 5 + (i - _count + 1))).ToString();
                    }
                    yield return new WaitForSeconds(0.1f);
                }
            }
        }
    }

    /// <summary>
    /// Ends a turn. It stops the Collision timer, hides all spin objects, ends the speed-up, adds
    /// balls collected during the shot (countAddBall) to countBall, and counts the turn in
    /// countBlock, updating the best. It then trims or grows objRootBall to exactly countBall
    /// children, puts them all back at the launch spot with only the first visible, and calls
    /// CreateObject.
    /// </summary>
    public void DoneShot()
    {
        CancelInvoke("Collision");
        for (int i = 0; i < StaticScript.instance.objPoolSpin.childCount; i++)
        {
            StaticScript.instance.objPoolSpin.GetChild(i).gameObject.SetActive(false);
        }
        StaticScript.instance.isSpeedUp = false;
        Time.timeScale = 1;
        txtSpeedUp.SetActive(false);
        StaticScript.instance.countBall += StaticScript.instance.countAddBall;
        StaticScript.instance.countBallLeft = StaticScript.instance.countBall;
        StaticScript.instance.countAddBall = 0;
        StaticScript.instance.isFirstBallCollision = false;

        StaticScript.instance.countBlock++;
        if (StaticScript.instance.bestBlock < StaticScript.instance.countBlock)
        {
            StaticScript.instance.bestBlock = StaticScript.instance.countBlock;
        }

        txtBall.transform.position = new Vector3(StaticScript.instance.PosBall, -4.94f);
        txtBall.text = StaticScript.instance.countBall.ToString();
        UpdateText();
        // Runs backwards because reparenting removes a child from objRootBall and shifts the
        // indices of the children after it.
        for (int j = StaticScript.instance.objRootBall.childCount - 1; j >= StaticScript.instance.countBall; j--)
        {
            StaticScript.instance.objRootBall.GetChild(j).gameObject.SetActive(false);
            StaticScript.instance.objRootBall.GetChild(j).parent = StaticScript.instance.objPoolBall;
        }
        // The start index is read once, so this adds exactly countBall minus the current child
        // count. Example: 3 children and countBall 5 add two balls.
        for (int i = StaticScript.instance.objRootBall.childCount; i < StaticScript.instance.countBall; i++)
        {
            if (StaticScript.instance.objPoolBall.childCount > 0)
            {
                // Reparenting takes the ball out of the pool, so the next GetChild(0) returns a
                // different pooled ball.
                var _ball = StaticScript.instance.objPoolBall.GetChild(0);
                _ball.parent = StaticScript.instance.objRootBall;
                _ball.position = new Vector2(StaticScript.instance.PosBall, -4.44f);
                _ball.GetComponent<BallScript>().EnableBall(0, false, false);
                _ball.gameObject.SetActive(true);
            }
            else
            {
                var ball = Instantiate(prefBall, new Vector2(StaticScript.instance.PosBall, -4.44f), Quaternion.identity, StaticScript.instance.objRootBall);
                ball.GetComponent<BallScript>().EnableBall(0, false, false);
            }
        }
        for (int i = 0; i < StaticScript.instance.objRootBall.childCount; i++)
        {
            if (i == 0)
            {
                StaticScript.instance.objRootBall.GetChild(i).gameObject.SetActive(true);
            }
            else
            {
                StaticScript.instance.objRootBall.GetChild(i).gameObject.SetActive(false);
            }
            StaticScript.instance.objRootBall.GetChild(i).position = new Vector2(StaticScript.instance.PosBall, -4.44f);
        }
        CreateObject();
    }

    /// <summary>
    /// Builds a row of exactly 7 values: 50% chance of one negative id, always -6, 25% chance of
    /// -7, some bricks each with health equal to countBlock, and zeros to fill. Random.Range with
    /// ints excludes the max. With 1 to 3 entries before the bricks, the brick count ranges from 2
    /// up to 6 minus that count, so the list never passes 7. Example: with 3 entries the range is
    /// (2,4), giving 2 or 3 bricks.
    /// </summary>
    void CreateObject()
    {
        var objAdd = new System.Collections.Generic.List<int>();
        int ran = Random.Range(0, 2);//50% có số âm
        if (ran == 0)
        {
            // The draw gives -7 to -1. Mapping -6 and -7 to -8 keeps this entry from repeating the
            // -6 and -7 added below. The result is one of -5 to -1 at 1/7 each, or -8 at 2/7.
            int _negative = Random.Range(-7, 0);
            if (_negative == -6 || _negative == -7)
            {
                _negative = -8;
            }
            objAdd.Add(_negative);
        }
        objAdd.Add(-6);
        int random = Random.Range(0, 4);//25% có ball
        if (random == 0)
        {
            objAdd.Add(-7);//ball
        }
        int countVuong = Random.Range(2, 7 - objAdd.Count);//số lượng gạch
        for (int i = 0; i < countVuong; i++)
        {
            objAdd.Add(StaticScript.instance.countBlock);//gạch
        }
        for (int i = objAdd.Count; i < 7; i++)
        {
            objAdd.Add(0);//không gì cả
        }

        // Shuffles the row by sorting on random keys from a System.Random that is separate from
        // UnityEngine.Random.
        System.Random rd = new System.Random();
        var newRow = objAdd.OrderBy(item => rd.Next()).ToList();//random

        // Goes from the bottom row upward, so each row moves into a cell that was already emptied
        // earlier in the loop. Whatever is in row 7, and any child whose name contains "EAT", is
        // deactivated and sent to objPoolItem instead of being moved.
        for (int i = 7; i >= 0; i--)
        {
            for (int j = 0; j < 7; j++)
            {
                if (objRoot[i][j].transform.childCount > 0)
                {
                    if (i == 7 || objRoot[i][j].transform.GetChild(0).name.Contains("EAT"))
                    {
                        var _obj = objRoot[i][j].transform.GetChild(0).gameObject;
                        _obj.SetActive(false);
                        _obj.transform.parent = StaticScript.instance.objPoolItem;
                    }
                    else
                    {
                        // After reparenting, the moved object is the lower cell's only child, so
                        // GetChild(0) on the next line finds it. iTween slides it to the cell's
                        // position over 0.3 s.
                        objRoot[i][j].transform.GetChild(0).parent = objRoot[i + 1][j].transform;
                        iTween.MoveTo(objRoot[i + 1][j].transform.GetChild(0).gameObject, objRoot[i + 1][j].transform.position, 0.3f);
                    }
                }
                // The new row is placed into row 0 in the same pass, after row 0's old contents
                // have moved down. Each object starts 1.03 units above its cell and is tweened
                // down, which gives a slide-in.
                if (i == 0)
                {
                    if (newRow[j] > 0)//gạch
                    {
                        if (StaticScript.instance.objPoolBlockVuong.childCount > 0)
                        {
                            var _vuong = StaticScript.instance.objPoolBlockVuong.GetChild(0);
                            _vuong.parent = objRoot[i][j].transform;
                            _vuong.localPosition = new Vector2(0,1.03f);
                            _vuong.GetComponent<BlockScript>().EnableBlock(newRow[j]);
                            _vuong.gameObject.SetActive(true);
                        }
                        else
                        {
                            var _vuong = Instantiate(prefBlockVuong, (Vector2)objRoot[i][j].transform.position + new Vector2(0, 1.03f), Quaternion.identity, objRoot[i][j].transform);
                            _vuong.GetComponent<BlockScript>().EnableBlock(newRow[j]);
                        }
                        iTween.MoveTo(objRoot[i][j].transform.GetChild(0).gameObject, objRoot[i][j].transform.position, 0.3f);
                    }
                    else if (newRow[j] < 0)//ball
                    {
                        if (StaticScript.instance.objPoolItem.childCount > 0)
                        {
                            var _vuong = StaticScript.instance.objPoolItem.GetChild(0);
                            _vuong.parent = objRoot[i][j].transform;
                            _vuong.localPosition = new Vector2(0,1.03f);
                            _vuong.GetComponent<ItemScript>().EnableItem(newRow[j]);
                            // Items are named with their id. Save writes that name back into the
                            // map, and OnStartGame parses it as an int.
                            _vuong.name = newRow[j].ToString();
                            _vuong.gameObject.SetActive(true);
                        }
                        else
                        {
                            var _vuong = Instantiate(prefItem, (Vector2)objRoot[i][j].transform.position + new Vector2(0, 1.03f), Quaternion.identity, objRoot[i][j].transform);
                            _vuong.GetComponent<ItemScript>().EnableItem(newRow[j]);
                            _vuong.name = newRow[j].ToString();
                        }
                        iTween.MoveTo(objRoot[i][j].transform.GetChild(0).gameObject, objRoot[i][j].transform.position, 0.3f);
                    }
                }
            }
        }

        // Placed after the spawn, so the saved checkpoint map already contains the new top row.
        if (isCheckpoint)
        {
            isCheckpoint = false;
            txtCheckpoint.gameObject.SetActive(false);
            SaveCheckpoint();
        }
        // The continue price is countBlock * 0.8 truncated; countBlock 37 gives 29.6, which
        // becomes 29. The continue panel appears when gems strictly exceed the price or a
        // checkpoint above 1 exists. Otherwise the final score is shown, preceded by the rate
        // prompt until the "rate" pref is 1.
        if (CheckGameOver())
        {
            StaticScript.instance.AddSound(6);
            int price = (int)(StaticScript.instance.countBlock * 0.8f);
            if (price < StaticScript.instance.countGem || StaticScript.instance.checkpoint > 1)
            {
                objContinue.SetActive(true);
                if (StaticScript.instance.checkpoint > 1)
                {
                    txtContinueCheckpoint.text = "check point at level " + StaticScript.instance.checkpoint;
                    btnContinueCheckpoint.SetActive(true);
                    btnContinueReplay.SetActive(false);
                }
                else
                {
                    txtContinueCheckpoint.text = "no check point";
                    btnContinueCheckpoint.SetActive(false);
                    btnContinueReplay.SetActive(true);
                }
                if (price < StaticScript.instance.countGem)
                {
                    txtContinueGem.text = price.ToString();
                    btnContinue.SetActive(true);
                }
                else
                {
                    btnContinue.SetActive(false);
                }
            }
            else
            {
                txtOverScore.text = StaticScript.instance.countBlock.ToString();
                txtOverBest.text = StaticScript.instance.bestBlock.ToString();

                if (PlayerPrefs.GetInt("rate") != 1)
                {
                    objRate.SetActive(true);
                }
                else
                {
                    objGameOver.SetActive(true);
                }
            }
        }
        else
        {
            // On every 50th turn the objAds panel is shown with the turn number, and isTouch stays
            // false, so aiming is blocked here. ButtonPlay is one method in this class that sets
            // it true again.
            if (StaticScript.instance.countBlock % 50 == 0)
            {
                StaticScript.instance.AddSound(8);
                txtAds.text = StaticScript.instance.countBlock.ToString();
                objAds.SetActive(true);
            }
            else
            {
                StaticScript.instance.isTouch = true;
            }
            btnPause.interactable = true;
        }
        // Runs for every outcome, including game over, so the saved map always matches the board
        // after the shift.
        Save();
    }

    /// <summary>
    /// True as soon as any bottom-row cell's child has "Block" in its name. Items in row 7 do not
    /// end the game.
    /// </summary>
    bool CheckGameOver()
    {
        bool gameOver = false;
        for (int i = 0; i < 7; i++)
        {
            if (objRoot[7][i].transform.childCount > 0)
            {
                if (objRoot[7][i].transform.GetChild(0).name.Contains("Block"))
                {
                    gameOver = true;
                    break;
                }
            }
        }
        return gameOver;
    }

    /// <summary>
    /// Map format: 56 entries in row-major order joined by '.'. A child whose name contains "Vuong"
    /// is written as its health, any other child by its name, and an empty cell as 0. The trailing
    /// dot is removed, so a row start of block health 3, item -6, empty becomes "3.-6.0".
    /// OnStartGame reads each entry with int.Parse, so every stored name must be an integer string.
    /// </summary>
    void Save()
    {
        PlayerPrefs.SetInt("Best", StaticScript.instance.bestBlock);
        PlayerPrefs.SetInt("CountBall", StaticScript.instance.countBall);
        PlayerPrefs.SetInt("Gem", StaticScript.instance.countGem);
        PlayerPrefs.SetFloat("PosBall", StaticScript.instance.PosBall);

        PlayerPrefs.SetInt("CountBlock", StaticScript.instance.countBlock);
        string _block = string.Empty;
        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (objRoot[i][j].transform.childCount > 0)
                {
                    if (objRoot[i][j].transform.GetChild(0).name.Contains("Vuong"))
                    {
                        _block += objRoot[i][j].transform.GetChild(0).GetComponent<BlockScript>().health + ".";
                    }
                    else
                    {
                        _block += objRoot[i][j].transform.GetChild(0).name + ".";
                    }
                }
                else
                {
                    _block += "0.";
                }
            }
        }
        PlayerPrefs.SetString("Map", _block.Remove(_block.Length - 1));
    }

    /// <summary>
    /// Starts or restores a game. Replay and Checkpoint call ClearMap first, which returns balls
    /// and grid objects to their pools. Without that, the ball loop here would add countBall balls
    /// on top of those already under objRootBall.
    /// </summary>
    public void OnStartGame()
    {
        StaticScript.instance.AddSound(1);
        UpdateText();
        btnPause.interactable = true;
        Time.timeScale = 1;
        txtSpeedUp.SetActive(false);
        txtBall.transform.position = new Vector3(StaticScript.instance.PosBall, -4.94f);
        txtBall.text = StaticScript.instance.countBall.ToString();
        for (int i = 0; i < StaticScript.instance.countBall; i++)
        {
            if (StaticScript.instance.objPoolBall.childCount > 0)
            {
                var ball = StaticScript.instance.objPoolBall.GetChild(0).gameObject;
                ball.transform.position = new Vector2(StaticScript.instance.PosBall, -4.44f);
                ball.transform.parent = StaticScript.instance.objRootBall;
                ball.GetComponent<BallScript>().EnableBall(0,false,false);
                // Pooled balls were deactivated when pooled, so only the first is switched on. New
                // instances start active, so all but the first are switched off below.
                if (i == 0)
                {
                    ball.SetActive(true);
                }
            }
            else
            {
                var ball = Instantiate(prefBall, new Vector2(StaticScript.instance.PosBall, -4.44f), Quaternion.identity, StaticScript.instance.objRootBall);
                ball.GetComponent<BallScript>().EnableBall(0, false, false);
                if (i != 0)
                {
                    ball.SetActive(false);
                }
            }
        }

        // An empty map means a new game. The first row uses its own odds: 50% chance of a negative
        // in -5 to -1, always -6, and 50% chance of -7. Save runs at once so a restart loads this
        // row instead of rolling again.
        if (PlayerPrefs.GetString("Map", string.Empty) == string.Empty)
        {
            var objAdd = new System.Collections.Generic.List<int>();
            int ran = Random.Range(0, 2);
            if (ran == 0)
            {
                objAdd.Add(Random.Range(-5, 0));
            }
            objAdd.Add(-6);
            int random = Random.Range(0, 2);
            if (random == 0)
            {
                objAdd.Add(-7);//ball
            }
            int countVuong = Random.Range(2, 7 - objAdd.Count);
            for (int i = 0; i < countVuong; i++)
            {
                objAdd.Add(StaticScript.instance.countBlock);//vuong
            }
            for (int i = objAdd.Count; i < 7; i++)
            {
                objAdd.Add(0);
            }

            System.Random rd = new System.Random();
            var newRow = objAdd.OrderBy(item => rd.Next()).ToList();//random
            for (int j = 0; j < 7; j++)
            {
                if (newRow[j] > 0)
                {
                    if (StaticScript.instance.objPoolBlockVuong.childCount > 0)
                    {
                        var _vuong = StaticScript.instance.objPoolBlockVuong.GetChild(0);
                        _vuong.parent = objRoot[0][j].transform;
                        _vuong.localPosition = new Vector2(0, 1.03f);
                        _vuong.GetComponent<BlockScript>().EnableBlock(newRow[j]);
                        _vuong.gameObject.SetActive(true);
                    }
                    else
                    {
                        var _vuong = Instantiate(prefBlockVuong, (Vector2)objRoot[0][j].transform.position + new Vector2(0, 1.03f), Quaternion.identity, objRoot[0][j].transform);
                        _vuong.GetComponent<BlockScript>().EnableBlock(newRow[j]);
                    }
                    iTween.MoveTo(objRoot[0][j].transform.GetChild(0).gameObject, objRoot[0][j].transform.position, 0.3f);
                }
                else if (newRow[j] < 0)//ball
                {
                    if (StaticScript.instance.objPoolItem.childCount > 0)
                    {
                        var _vuong = StaticScript.instance.objPoolItem.GetChild(0);
                        _vuong.parent = objRoot[0][j].transform;
                        _vuong.localPosition = new Vector2(0, 1.03f);
                        _vuong.GetComponent<ItemScript>().EnableItem(newRow[j]);
                        _vuong.gameObject.SetActive(true);
                    }
                    else
                    {
                        var _vuong = Instantiate(prefItem, (Vector2)objRoot[0][j].transform.position + new Vector2(0, 1.03f), Quaternion.identity, objRoot[0][j].transform);
                        _vuong.GetComponent<ItemScript>().EnableItem(newRow[j]);
                    }
                    iTween.MoveTo(objRoot[0][j].transform.GetChild(0).gameObject, objRoot[0][j].transform.position, 0.3f);
                }
            }
            Save();
        }
        else
        {
            // Restores a saved map entry by entry in the same row-major order Save wrote it.
            // Positive entries become blocks with that health, negative entries become items with
            // that id, and 0 stays empty. int.Parse throws on any entry that is not an integer.
            string _block = PlayerPrefs.GetString("Map");
            string[] _split = _block.Split('.');//cắt chuỗi
            int count = 0;
            for (int i = 0; i < 8; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    int id = int.Parse(_split[count]);
                    if (id > 0)
                    {
                        if (StaticScript.instance.objPoolBlockVuong.childCount > 0)
                        {
                            var _vuong = StaticScript.instance.objPoolBlockVuong.GetChild(0);
                            _vuong.parent = objRoot[i][j].transform;
                            _vuong.localPosition = new Vector2(0, 1.03f);
                            _vuong.GetComponent<BlockScript>().EnableBlock(id);
                            _vuong.gameObject.SetActive(true);
                        }
                        else
                        {
                            var _vuong = Instantiate(prefBlockVuong, (Vector2)objRoot[i][j].transform.position + new Vector2(0, 1.03f), Quaternion.identity, objRoot[i][j].transform);
                            _vuong.GetComponent<BlockScript>().EnableBlock(id);
                        }
                        iTween.MoveTo(objRoot[i][j].transform.GetChild(0).gameObject, objRoot[i][j].transform.position, 0.3f);
                    }
                    else if (id < 0)
                    {
                        if (StaticScript.instance.objPoolItem.childCount > 0)
                        {
                            var _vuong = StaticScript.instance.objPoolItem.GetChild(0);
                            _vuong.parent = objRoot[i][j].transform;
                            _vuong.localPosition = new Vector2(0, 1.03f);
                            _vuong.GetComponent<ItemScript>().EnableItem(id);
                            _vuong.gameObject.SetActive(true);
                        }
                        else
                        {
                            var _vuong = Instantiate(prefItem, (Vector2)objRoot[i][j].transform.position + new Vector2(0, 1.03f), Quaternion.identity, objRoot[i][j].transform);
                            _vuong.GetComponent<ItemScript>().EnableItem(id);
                        }
                        iTween.MoveTo(objRoot[i][j].transform.GetChild(0).gameObject, objRoot[i][j].transform.position, 0.3f);
                    }
                    count++;
                }
            }
        }

        // Runs the same game-over check as CreateObject, because a loaded map can already have a
        // block in row 7. If none is found, the touch flags are reset so the first aim can start.
        if (CheckGameOver())
        {
            StaticScript.instance.AddSound(6);
            int price = (int)(StaticScript.instance.countBlock * 0.8f);
            if (price < StaticScript.instance.countGem || StaticScript.instance.checkpoint > 1)
            {
                objContinue.SetActive(true);
                if (StaticScript.instance.checkpoint > 1)
                {
                    txtContinueCheckpoint.text = "check point at level " + StaticScript.instance.checkpoint;
                    btnContinueCheckpoint.SetActive(true);
                    btnContinueReplay.SetActive(false);
                }
                else
                {
                    txtContinueCheckpoint.text = "no check point";
                    btnContinueCheckpoint.SetActive(false);
                    btnContinueReplay.SetActive(true);
                }
                if (price < StaticScript.instance.countGem)
                {
                    txtContinueGem.text = price.ToString();
                    btnContinue.SetActive(true);
                }
                else
                {
                    btnContinue.SetActive(false);
                }
            }
            else
            {
                txtOverScore.text = StaticScript.instance.countBlock.ToString();
                txtOverBest.text = StaticScript.instance.bestBlock.ToString();

                if (PlayerPrefs.GetInt("rate") != 1)
                {
                    objRate.SetActive(true);
                }
                else
                {
                    objGameOver.SetActive(true);
                }
            }
        }
        else
        {
            StaticScript.instance.isEnableTouch = true;
            StaticScript.instance.isTouch = true;
            StaticScript.instance.isTouched = false;
            StaticScript.instance.isSpeedUp = false;
            StaticScript.instance.isFirstBallCollision = false;
        }
    }

    public void UpdateText()
    {
        txtBest.text = StaticScript.instance.bestBlock.ToString();
        txtTurn.text = StaticScript.instance.countBlock.ToString();
        txtGem.text = StaticScript.instance.countGem.ToString();
    }

    /// <summary>
    /// Clears the saved map before OnStartGame so it takes the new-game branch. Ball count,
    /// position, turn and checkpoint go back to 1 or 0 in memory and in PlayerPrefs. Best score and
    /// gems are kept. A checkpoint of 1 counts as none, since the continue panel tests for a value
    /// above 1.
    /// </summary>
    public void Replay()
    {
        PlayerPrefs.SetString("Map", string.Empty);
        ClearMap();
        StaticScript.instance.countBall = 1;
        PlayerPrefs.SetInt("CountBall", 1);
        StaticScript.instance.countAddBall = 0;
        StaticScript.instance.countBallLeft = 1;
        StaticScript.instance.isFirstBallCollision = false;
        StaticScript.instance.PosBall = 0;
        PlayerPrefs.SetFloat("PosBall", 0);

        StaticScript.instance.countBlock = 1;
        PlayerPrefs.SetInt("CountBlock", 1);

        StaticScript.instance.isTouch = true;
        StaticScript.instance.isTouched = false;
        StaticScript.instance.isSpeedUp = false;

        StaticScript.instance.checkpoint = 1;
        PlayerPrefs.SetInt("Checkpoint", 1);

        OnStartGame();
    }

    /// <summary>
    /// Returns every ball to objPoolBall, going backwards for the same index reason as in DoneShot.
    /// Each grid child goes to the block pool if its name contains "Vuong", otherwise to the item
    /// pool.
    /// </summary>
    void ClearMap()
    {
        for (int i = StaticScript.instance.objRootBall.childCount - 1; i >= 0; i--)
        {
            StaticScript.instance.objRootBall.GetChild(i).gameObject.SetActive(false);
            StaticScript.instance.objRootBall.GetChild(i).parent = StaticScript.instance.objPoolBall;
        }
        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (objRoot[i][j].transform.childCount > 0)
                {
                    if (objRoot[i][j].transform.GetChild(0).name.Contains("Vuong"))
                    {
                        var _vuong = objRoot[i][j].transform.GetChild(0).gameObject;
                        _vuong.transform.parent = StaticScript.instance.objPoolBlockVuong;
                        _vuong.SetActive(false);
                    }
                    else
                    {
                        var _obj = objRoot[i][j].transform.GetChild(0).gameObject;
                        _obj.transform.parent = StaticScript.instance.objPoolItem;
                        _obj.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Paid continue: removes only blocks in rows 4 to 7 and leaves items in place, then saves.
    /// ButtonContinue takes the gems before it and resumes play after it.
    /// </summary>
    public void Continue()
    {
        // Rows 4 to 7 are the lower four of the eight rows, the ones closest to the losing row.
        for (int i = 4; i < 8; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (objRoot[i][j].transform.childCount > 0)
                {
                    if (objRoot[i][j].transform.GetChild(0).name.Contains("Vuong"))
                    {
                        var _vuong = objRoot[i][j].transform.GetChild(0).gameObject;
                        _vuong.transform.parent = StaticScript.instance.objPoolBlockVuong;
                        _vuong.SetActive(false);
                    }
                }
            }
        }
        Save();
    }

    /// <summary>
    /// Restores the checkpoint state. countBlock becomes the checkpoint level, and the ball count
    /// is read from CCountBall. Both checkpoint keys are reset to 1, so one checkpoint can be used
    /// once. CMap is copied into Map so that OnStartGame loads the saved board; an empty CMap makes
    /// it build a new first row instead.
    /// </summary>
    public void Checkpoint()
    {
        ClearMap();
        StaticScript.instance.countBlock = StaticScript.instance.checkpoint;
        PlayerPrefs.SetInt("CountBlock", StaticScript.instance.countBlock);
        StaticScript.instance.checkpoint = 1;
        PlayerPrefs.SetInt("Checkpoint", 1);
        StaticScript.instance.countBall = PlayerPrefs.GetInt("CCountBall");
        PlayerPrefs.SetInt("CountBall", StaticScript.instance.countBall);
        PlayerPrefs.SetInt("CCountBall", 1);
        StaticScript.instance.countBallLeft = StaticScript.instance.countBall;
        PlayerPrefs.SetString("Map", PlayerPrefs.GetString("CMap"));
        OnStartGame();
    }

    /// <summary>
    /// Scans rows 0 to 6, leaving out row 7, for any "Block" child. If none is found, a checkpoint
    /// is flagged for the next CreateObject. The shown level is countBlock + 1 because DoneShot
    /// increments countBlock before CreateObject saves. Example: countBlock 20 shows "level 21",
    /// and SaveCheckpoint then stores 21.
    /// </summary>
    public void CheckCheckPoint()
    {
        bool hetGach = true;
        for (int i = 0; i < 7; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (objRoot[i][j].transform.childCount > 0)
                {
                    if (objRoot[i][j].transform.GetChild(0).name.Contains("Block"))
                    {
                        hetGach = false;
                        break;
                    }
                }
            }
            if (!hetGach)
            {
                break;
            }
        }
        if (hetGach)
        {
            StaticScript.instance.AddSound(7);
            isCheckpoint = true;
            txtCheckpoint.text = "level " + (StaticScript.instance.countBlock + 1) + "\ncheck point";
            txtCheckpoint.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Writes the same map format as Save, but under CMap, together with the level and the ball
    /// count. By this point countBall already includes the balls collected during the shot, because
    /// DoneShot added them before calling CreateObject.
    /// </summary>
    void SaveCheckpoint()
    {
        StaticScript.instance.checkpoint = StaticScript.instance.countBlock;
        PlayerPrefs.SetInt("Checkpoint", StaticScript.instance.checkpoint);
        PlayerPrefs.SetInt("CCountBall", StaticScript.instance.countBall);
        string _block = string.Empty;
        for (int i = 0; i < 8; i++)
        {
            for (int j = 0; j < 7; j++)
            {
                if (objRoot[i][j].transform.childCount > 0)
                {
                    if (objRoot[i][j].transform.GetChild(0).name.Contains("Vuong"))
                    {
                        _block += objRoot[i][j].transform.GetChild(0).GetComponent<BlockScript>().health + ".";
                    }
                    else
                    {
                        _block += objRoot[i][j].transform.GetChild(0).name + ".";
                    }
                }
                else
                {
                    _block += "0.";
                }
            }
        }
        PlayerPrefs.SetString("CMap", _block.Remove(_block.Length - 1));
    }

    /// <summary>
    /// Restarts a 5 s timer for Collision. Invoke uses scaled time, so the delay shrinks during
    /// speed-up.
    /// </summary>
    public void CheckCollision()
    {
        CancelInvoke("Collision");
        Invoke("Collision", 5f);
    }

    /// <summary>
    /// While a shot runs, this reschedules itself every 7 s and checks whether a ball's normalized
    /// velocity is nearly horizontal (|y| &lt; 0.1 with x not zero). For the first such ball it
    /// places one spin object at x 0 and that ball's height, reusing an inactive one from
    /// objPoolSpin or creating one. DoneShot cancels the timer and hides the spins. Outside a shot
    /// it simply waits another 5 s.
    /// </summary>
    void Collision()
    {
        if (StaticScript.instance.isSpeedUp)
        {
            if (!StaticScript.instance.isFirstBallCollision)
            {
                StaticScript.instance.isFirstBallCollision = true;
            }
            Invoke("Collision", 7f);
            for (int i = 0; i < StaticScript.instance.objRootBall.childCount; i++)
            {
                Vector2 velo = StaticScript.instance.objRootBall.GetChild(i).GetComponent<Rigidbody2D>().velocity.normalized;
                if (velo.x != 0 && Mathf.Abs(velo.y) < 0.1f)
                {
                    bool _noNew = false;
                    for (int j = 0; j < StaticScript.instance.objPoolSpin.childCount; j++)
                    {
                        if (!StaticScript.instance.objPoolSpin.GetChild(j).gameObject.activeInHierarchy)
                        {
                            _noNew = true;
                            StaticScript.instance.objPoolSpin.GetChild(j).position = new Vector2(0, StaticScript.instance.objRootBall.GetChild(i).position.y);
                            StaticScript.instance.objPoolSpin.GetChild(j).gameObject.SetActive(true);
                            break;
                        }
                    }
                    if (!_noNew)
                    {
                        Instantiate(prefSpin, new Vector2(0, StaticScript.instance.objRootBall.GetChild(i).position.y), Quaternion.identity, StaticScript.instance.objPoolSpin);
                    }
                    // The break limits the handling to one ball, so each call adds at most one
                    // spin object.
                    break;
                }
            }
        }
        else
        {
            CancelInvoke("Collision");
            Invoke("Collision", 5f);
        }
    }

    /// <summary>
    /// The continue button: pays the price offered in gems, clears the lower rows and resumes play.
    /// </summary>
    public void ButtonContinue()
    {
        // The price uses the same truncated countBlock * 0.8 as the continue panel, so it matches
        // the shown price while countBlock is unchanged. Gems are deducted before Continue saves,
        // so the stored gem count includes the payment. ButtonPlay then checks for game over again
        // on the cleared board.
        StaticScript.instance.countGem -= (int)(StaticScript.instance.countBlock * 0.8f);
        Continue();
        UpdateText();
        btnPause.interactable = true;
        ButtonPlay();
    }

    /// <summary>
    /// The rate prompt's button: it is not shown again, and the game-over panel takes its place.
    /// </summary>
    public void ButtonRate()
    {
        StaticScript.instance.AddSound(1);
        PlayerPrefs.SetInt("rate", 1);
        objGameOver.SetActive(true);
    }

    /// <summary>
    /// Checks the board again. If a block is still in row 7, the same continue or game-over panels
    /// as in CreateObject are shown. Otherwise the touch flags are reset so the player can aim.
    /// </summary>
    public void ButtonPlay()
    {
        StaticScript.instance.AddSound(1);
        if (CheckGameOver())
        {
            StaticScript.instance.AddSound(6);
            int price = (int)(StaticScript.instance.countBlock * 0.8f);
            if (price < StaticScript.instance.countGem || StaticScript.instance.checkpoint > 1)
            {
                objContinue.SetActive(true);
                if (StaticScript.instance.checkpoint > 1)
                {
                    txtContinueCheckpoint.text = "check point at level " + StaticScript.instance.checkpoint;
                    btnContinueCheckpoint.SetActive(true);
                    btnContinueReplay.SetActive(false);
                }
                else
                {
                    txtContinueCheckpoint.text = "no check point";
                    btnContinueCheckpoint.SetActive(false);
                    btnContinueReplay.SetActive(true);
                }
                if (price < StaticScript.instance.countGem)
                {
                    txtContinueGem.text = price.ToString();
                    btnContinue.SetActive(true);
                }
                else
                {
                    btnContinue.SetActive(false);
                }
            }
            else
            {
                txtOverScore.text = StaticScript.instance.countBlock.ToString();
                txtOverBest.text = StaticScript.instance.bestBlock.ToString();

                if (PlayerPrefs.GetInt("rate") != 1)
                {
                    objRate.SetActive(true);
                }
                else
                {
                    objGameOver.SetActive(true);
                }
            }
        }
        else
        {
            StaticScript.instance.isEnableTouch = true;
            StaticScript.instance.isTouch = true;
            StaticScript.instance.isTouched = false;
            StaticScript.instance.isSpeedUp = false;
            StaticScript.instance.isFirstBallCollision = false;
        }
    }

}
