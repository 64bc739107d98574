/*
 * Runs gameplay for one level: spawns balls on schedule, updates them, moves the player's board
 * between slots, and reports bounces, misses and level end through its Action fields. setLevel
 * stores the level and resets the clock but leaves the component disabled, so Update runs only
 * once a caller enables it. Each frame Update advances time, spawns the next ball once its time
 * passes, and finishes when no spawns remain and the ball list is empty. The layer, board, static
 * board and background are created lazily by the ensure methods.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using ResourceCash;


public class TOPlatform : Button4
{
    Layer layer;
    public TOBoard board;
    UIButton b;

    List<TOBall> balls;

    TOBallCache ballCache;

    float time;
    int nextBallIndex;
    TOLevelData currentLevel;
    public Action onFinishLevel;
    public Action<TOBall> onBallBounce;
    public Action<TOBall> onBallGenerate;
    public Action<TOBall> onFail;

    /// <summary>
    /// In automatic mode the board moves itself to each bounce slot and the static board is
    /// skipped.
    /// </summary>
    private bool automatic;

    private TOGameBackground background;

    public bool hardMode;
    private TOStaticBoard staticBoard;

    protected override void Start()
    {
        base.Start();
        Priority = TOGameValues.Shared.gameButtonPriority;
        ensureLayer();
    }

    public Layer Layer { get { return layer; } }

    public float bottomY
    {
        get
        {
            return board.y;
        }
    }
    public int slotCount
    {
        get
        {
            return TOGameValues.Shared.slotCount;
        }
    }

    public TOLevelData CurrentLevel
    {
        get
        {
            return currentLevel;
        }
    }

    /// <summary>
    /// Survival levels are rebuilt with a new random seed because their queue and levelID were
    /// consumed; normal levels replay the same data.
    /// </summary>
    internal void restartLastLevel(bool automatic = false, float startDelay = 0)
    {
        if (currentLevel.isSurvival)
        {
            currentLevel = TOLevelData.createSurvival();
        }
        setLevel(currentLevel, automatic, startDelay);
    }

    public void handleLastTouch(bool doEvenDisable = false)
    {
        if (!doEvenDisable && !enabled)
            return;

        var pos = UICamera.lastTouchPosition;
        float percent = (pos.x / Screen.width);
        // Screen x maps linearly to slots: with 3 slots on a 900 pixel screen, x 450 gives 1.5 and
        // slot 1, and x at the full width gives 3, clamped to 2.
        int slotIndex = Mathf.Clamp((int)(percent * slotCount), 0, slotCount - 1);
        board.setSlot(slotIndex);
    }

    public void ballBounced(TOBall ball, int slotIndex)
    {
        if (onBallBounce != null)
        {
            onBallBounce(ball);
        }

        if (board.currentSlot == slotIndex)
        {
            board.playHitAnim();
        }
    }

    public void ballWillBounce(TOBall ball, int slotIndex)
    {
        if (automatic)
        {
            board.setSlot(slotIndex);
            return;
        }

        // If the slot is not yet full and the static board sits on it with health left, fillSlot
        // is called with 0.1 and the static board loses one health.
        if (!isSlotFilled(slotIndex))
        {
            if (staticBoard.hasHealth)
            {
                if (staticBoard.slotIndex == slotIndex)
                {
                    board.fillSlot(slotIndex, 0.1f);
                    staticBoard.decreaseHealth();
                }
            }
        }
    }

    public bool isSlotFilled(int slotIndex)
    {
        return board.isSlotFull(slotIndex);
    }

    public void ballFalled(TOBall tOBall)
    {
        // Disabling stops Update, freezing spawning and ball updates before onFail runs.
        enabled = false;
        if (onFail != null)
        {
            onFail(tOBall);
        }
    }

    void Update()
    {
        if (currentLevel == null)
            return;
        time += Time.deltaTime;
        // Spawning and finishing are exclusive branches, so at most one ball spawns per frame;
        // once all spawns are used the level ends only when no balls remain.
        if (nextBallIndex >= currentLevel.levelCount)
        {
            if (balls.Count == 0)
            {
                enabled = false;
                if (onFinishLevel != null)
                {
                    onFinishLevel();
                }
                return;
            }
        }
        else if (time > nextBallInfo.time)
        {
            generateBall();
        }
        for (int i = 0; i < balls.Count; i++)
        {
            var ball = balls[i];
            ball.update();
            // A ball that killed itself left the list, and the next one moved into its index.
            if (i < balls.Count && balls[i] != ball)
                i--;
        }
    }

    void generateBall()
    {
        var newBall = ballCache.newBall();

        // nextBallIndex advances only after fire, and in survival that step makes the next read of
        // nextBallInfo dequeue this ball's info.
        newBall.fire(this, nextBallInfo);
        nextBallIndex++;
        balls.Add(newBall);
        if (onBallGenerate != null)
        {
            onBallGenerate(newBall);
        }
    }

    public float getSlotXPos(int slotIndex)
    {
        return board.getSlotXPos(slotIndex);
    }

    /// <summary>
    /// Not cached: each read calls getBallInfo, which in survival may dequeue and refill, so it
    /// must follow the current index and time.
    /// </summary>
    private TOLevelData.BallSpawnInfo nextBallInfo
    {
        get
        {
            return currentLevel.getBallInfo(nextBallIndex, time, hardMode);
        }
    }

    /// <summary>
    /// Leftover balls go back to the cache, normal levels are sorted for index reads, and time
    /// starts at minus startDelay; with delay 1.5, a ball at time 0 spawns 1.5 seconds of enabled
    /// play later.
    /// </summary>
    internal void setLevel(TOLevelData tOLevelData, bool automatic = false, float startDelay = 0)
    {
        this.automatic = automatic;
        currentLevel = tOLevelData;
        if (ballCache == null)
        {
            ballCache = new TOBallCache();
        }
        if (balls == null)
        {
            balls = new List<TOBall>();
        }
        else
        {
            clear();
        }
        tOLevelData.sortBalls();
        nextBallIndex = 0;
        time = -startDelay;
        // The caller must set enabled to start the level.
        enabled = false;
    }

    private static void printTimes(TOLevelData tOLevelData)
    {
        for (int i = 0; i < tOLevelData.ballsInfos.Length; i++)
        {
            Debug.Log(tOLevelData.ballsInfos[i].time);
        }
    }

    public void killBall(TOBall tOBall)
    {
        balls.Remove(tOBall);
        ballCache.destroyBall(tOBall);
    }

    public int leftBallCount
    {
        get
        {
            // For survival this stays huge because levelCount is int.MaxValue.
            return currentLevel.levelCount - nextBallIndex;
        }
    }

    internal void clear()
    {
        // Does nothing until setLevel has created the list and cache.
        if (balls == null || ballCache == null)
            return;
        for (int i = 0; i < balls.Count; i++)
        {
            ballCache.destroyBall(balls[i]);
        }
        balls.Clear();
    }

    private void ensureBackground()
    {
        if (background == null)
        {
            background = Cash.Instantiate.Trioo_Game_Prefabs__background_prefab_TOGameBackground();
            background.setLayer(layer, 30f);
        }
    }

    private void ensureLayer()
    {
        if (layer == null)
        {
            // The platform moves under a new Layer at Z 20; board and static board are built on
            // it, and the static board starts hidden at health 0.
            layer = new GameObject("trio platform").AddComponent<Layer>();

            layer.Z = 20;
            tr.parent = layer.tr;
            tr.localPosition = new Vector3(0, 0, 0);
            board = Cash.Instantiate.Trioo_Game_Prefabs__board_prefab_TOBoard();
            board.init(slotCount, layer);
            staticBoard = Cash.Instantiate.Trioo_Game_Prefabs__static_board_prefab_TOStaticBoard();
            staticBoard.Tr.parent = layer.tr;
            // Scaled to the width of one slot.
            staticBoard.resize(layer.size.x / slotCount);
            setStaticBoardHealth(0, 1);
        }
    }

    public void setStaticBoardHealth(int health, int maxHealth)
    {
        staticBoard.setHealth(health, maxHealth);
        // Positive health moves the static board to a random slot with its top at the board's y;
        // zero health leaves it hidden.
        if (health > 0)
        {
            var index = UnityEngine.Random.Range(0, slotCount);
            staticBoard.slotIndex = index;
            staticBoard.setTopPos(new Vector3(board.getSlotXPos(index), board.y, 0.01f));
        }
    }

    public TOGameBackground getBackground()
    {
        ensureLayer();
        ensureBackground();

        return background;
    }

    public void setBackgroundIndex(int index, bool animation)
    {
        ensureLayer();
        ensureBackground();
        background.setTextureIndex(index, animation);
    }
}
