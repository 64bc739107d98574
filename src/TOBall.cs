/*
 * Moves one ball across the platform layer as a chain of hops, one per slot, going left to right
 * or, when reversed, right to left. fire places the ball just outside one edge at the top, sets
 * its horizontal speed and a full-height gravity, and picks the first target slot. The public
 * update (not Unity's Update, so some other code must call it each frame) applies gravity, plays a
 * squash effect and checks the exits. When the ball drops to the floor, it asks the platform
 * whether the target slot is filled. If so, bounce chooses the gravity for the next hop and moves
 * on to the next slot; if not, the platform is told the ball fell.
 */
using UnityEngine;

public class TOBall : MonoBehaviour
{
    public const float BOUNCE_ANIM_TOTAL_TIME = 0.13f;
    public Vector2 size;
    public Transform tr;
    private TOLevelData.BallSpawnInfo info;
    private TOPlatform platform;
    private float time;
    private float vel;
    private float vely;
    public int index;
    private float _gravity;
    private int nextSlot;
    private float bounceAnimTime;
    public TOFx fx;


    /// <summary>
    /// Derived from the local scale, so the squash animation in update briefly shifts minypos,
    /// maxypos and the x limits computed from it.
    /// </summary>
    public Vector2 realSize
    {
        get
        {
            Vector3 scale = tr.localScale;
            return new Vector2(scale.x * size.x, scale.y * size.y);
        }
    }
    /// <summary>
    /// Centred on the pivot; the setter keeps only the size and drops the rectangle's position.
    /// </summary>
    public Rect bounds
    {
        get
        {
            return new Rect(-size.x * 0.5f, -size.y * 0.5f, size.x, size.y);
        }
        set
        {
            size = value.size;
        }
    }
    internal void fire(TOPlatform platform, TOLevelData.BallSpawnInfo ballInfo)
    {
        GetComponent<Sprite>().RealColor = (Color)CommonCollections.RandomElement(TOGameValues.Shared.ballColors);
        info = ballInfo;
        this.platform = platform;
        tr.parent = platform.Layer.tr;

        time = 0;
        float xpos;
        if (info.isReversed)
        {
            // Reversed balls start just past the right edge and aim at the last slot first.
            xpos = maxxpos;
            nextSlot = platform.slotCount - 1;
        }
        else
        {
            xpos = minxpos;
            nextSlot = 0;
        }
        tr.localPosition = new Vector3(xpos, maxypos);
        // Speed crosses the whole span in jumpPeriod * slotCount seconds, e.g. span 12, jumpPeriod
        // 0.5, 6 slots: 12 / 3 = 4 units per second.
        vel = (maxxpos - minxpos) / (info.jumpPeriod * platform.slotCount);
        _gravity = calculateGravity(1f);
        vely = 0;
        bounceAnimTime = 0;
    }
    /// <summary>
    /// Solves height = ½·g·t² for a drop that lasts half of practicalPeriod, e.g. height 4,
    /// practicalPeriod 2: t = 1, g = -4 / 0.5 = -8. The result is negative because y grows upward.
    /// </summary>
    private float calculateGravity(float heightRate)
    {
        float height = (maxypos - minypos) * heightRate;
        //период минимального полета
        float period = info.practicalPeriod * 0.5f;
        return -height / (period * period * 0.5f);
    }
    private float midBounceVelY
    {
        get
        {
            float period = 0.5f * info.practicalPeriod;
            return period * _gravity;
        }
    }
    private Vector3 slotPos(int index)
    {
        return new Vector3(platform.getSlotXPos(index), minypos);
    }
    /// <summary>
    /// The floor sits a quarter of the ball's height above the platform's bottomY.
    /// </summary>
    private float minypos { get { return platform.bottomY + realSize.y * 0.25f; } }
    private float maxypos { get { return platform.Layer.size.y - realSize.y; } }
    private float minxpos { get { return -realSize.x * 0.5f; } }
    private float maxxpos { get { return platform.Layer.size.x + realSize.x * 0.5f; } }
    public void update()
    {
        bounceAnimTime -= Time.deltaTime;
        if (bounceAnimTime > 0)
        {
            // prog runs from -0.3 when the bounce starts to 0. x scale goes from 1.3·z and y scale
            // from 0.7·z back to z, so the ball lands flattened and eases back to round. z holds
            // the base uniform scale.
            float prog = bounceAnimTime / BOUNCE_ANIM_TOTAL_TIME;
            prog = -0.3f * prog;
            Vector3 scl = tr.localScale;
            scl.x = scl.z * (1f - prog);
            scl.y = scl.z * (1 + prog);
            tr.localScale = scl;
        }
        else
        {
            Vector3 scale = tr.localScale;
            scale.y = scale.z;
            scale.x = scale.z;
            tr.localScale = scale;

        }

        time += Time.deltaTime;
        // Velocity is updated before position, so this frame's gravity already affects this
        // frame's move.
        vely += Time.deltaTime * _gravity;
        Vector3 localPos = tr.localPosition;
        localPos += new Vector3(vel, vely) * Time.deltaTime;
        // Leaving past the far edge hands the ball to killBall and returns before the position is
        // written.
        if (info.isReversed)
        {
            if (localPos.x < minxpos)
            {
                platform.killBall(this);
                return;
            }
        }
        else if (localPos.x > maxxpos)
        {
            platform.killBall(this);
            return;
        }

        if (localPos.y < minypos)
        {
            // The platform hears about each landing before the filled check, whatever the outcome.
            platform.ballWillBounce(this, nextSlot);
            if (platform.isSlotFilled(nextSlot))
            {
                bounce();
                // Clamping to the floor makes the next hop start exactly from floor height.
                localPos.y = minypos;
            }
            else
            {
                // No clamp here: the position below the floor is still written, so a fallen ball
                // keeps sinking until the platform deals with it.
                platform.ballFalled(this);
            }
        }
        tr.localPosition = localPos;
    }

    private void bounce()
    {
        fx.play();
        bounceAnimTime = BOUNCE_ANIM_TOTAL_TIME;
        platform.ballBounced(this, nextSlot);
        if (info.isReversed)
        {
            // The final slot in the direction of travel gets a full-height hop. Slots in between
            // use heightAmount through recalculateGravityForMid.
            if (nextSlot == 0)
            {
                _gravity = calculateGravity(1);
                recalculateBounceVelY();
            }
            else if (nextSlot == -1)
            {
                platform.killBall(this);
                return;
            }
            else
            {
                recalculateGravityForMid();
                recalculateBounceVelY();
            }
            nextSlot--;
        }
        else
        {
            if (nextSlot == slotCount - 1)
            {
                _gravity = calculateGravity(1f);
                recalculateBounceVelY();
            }
            else if (nextSlot == slotCount)
            {
                platform.killBall(this);
                return;
            }
            else
            {
                recalculateGravityForMid();
                recalculateBounceVelY();
            }
            nextSlot++;
        }

    }
    private void recalculateBounceVelY()
    {
        // Launch speed v = -g·T/2 brings the ball back to the floor after practicalPeriod T, e.g.
        // g = -8, T = 2: v = 8, peak after 1 s at height 4. Lower mid hops keep the same T, so the
        // horizontal timing per slot stays the same.
        vely = -_gravity * info.practicalPeriod * 0.5f;
    }

    private int slotCount { get { return platform.slotCount; } }

    private void recalculateGravityForMid()
    {
        // heightAmount scales the peak height of the hops between slots, through calculateGravity.
        _gravity = calculateGravity(info.heightAmount);
    }
}
