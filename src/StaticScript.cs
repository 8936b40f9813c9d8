using UnityEngine;

/// <summary>
/// Shared state of the game: the pools, prefabs, sprites and sounds wired in the scene, and the
/// counters that ControllerScript saves, read back here at start so a relaunch resumes the game.
/// </summary>
public class StaticScript : MonoBehaviour
{
    public static StaticScript instance;

    public ControllerScript controller;
    public Transform objPoolBall, objRootBall, objPoolItem, objPoolBlockVuong, objPoolPrefBlock, objPoolEffCollisionBlock;
    public Transform objPoolBorderLeft, objPoolBorderRight, objPoolHorItem, objPoolVerItem, objPoolSpin, PoolAll;
    public GameObject prefEffLeftRight, prefHorVer, prefEffCollisionBlock, prefParBlockDestroy;
    public Sprite[] sprBall, sprBlock, sprItem;
    // 0 ball on block, 1 button, 2 block broken, 4 gem, 5 item, 6 game over, 7 checkpoint,
    // 8 milestone. Each is an AudioSource with EndSoundScript.
    public GameObject[] objSound;

    [HideInInspector]
    public int countBall, countBallLeft, countAddBall, countBlock, bestBlock, countGem, checkpoint;
    [HideInInspector]
    public float PosBall;
    [HideInInspector]
    public bool isEnableTouch, isTouch, isTouched, isSpeedUp, isFirstBallCollision, isActive5Dame;

    private void Awake()
    {
        instance = this;
        bestBlock = PlayerPrefs.GetInt("Best");
        countBall = PlayerPrefs.GetInt("CountBall", 1);
        countGem = PlayerPrefs.GetInt("Gem");
        PosBall = PlayerPrefs.GetFloat("PosBall");
        countBlock = PlayerPrefs.GetInt("CountBlock", 1);
        checkpoint = PlayerPrefs.GetInt("Checkpoint", 1);
        countBallLeft = countBall;
    }

    /// <summary>
    /// Turning the sound off and on again plays it from the start, and EndSoundScript turns it off
    /// once its clip has played.
    /// </summary>
    public void AddSound(int id)
    {
        objSound[id].SetActive(false);
        objSound[id].SetActive(true);
    }
}
