/*
 * Positions the player's board under one of the evenly spaced slots across a layer, and tracks a
 * timer per slot. A slot counts as full while its timer is zero or more. init lays out the slot
 * centres and sizes the board. setSlot moves the board and tops up the timer of the slot it now
 * covers. Update counts every timer down and tops up the current one again, so a slot the board
 * has just left stays full for slotTimeTolerance seconds. fillSlot can extend any slot's timer,
 * and playHitAnim plays a dip plus a particle burst.
 */
using UnityEngine;

public class TOBoard : MonoBehaviour
{
    const float DOWN_ANIM_TOTAL_TIME = 0.25f;
    public Transform tr;
    public Sprite sprite;
    public Rect bounds;
    private slotData[] slots;
    private Layer layer;
    private Vector2 posOffset;
    private int _currentSlotIndex;
    public float y;
    public ParticleSystem hitEffect;

    public Sprite main;

    private float downAnimTime;

    int slotCount
    {
        get
        {
            return slots.Length;
        }
    }
    static float slotTimeTolerance { get { return TOGameValues.Shared.slotTimeTolerance; } }
    public void init(int slotCount, Layer layer)
    {
        if (tr == null)
            tr = transform;
        this.layer = layer;
        slots = new slotData[slotCount];
        for (int i = 0; i < slots.Length; i++)
        {
            slotData slot = new slotData();
            // Starting at -tolerance makes every slot read as empty until the board or fillSlot
            // raises its timer.
            slot.time = -slotTimeTolerance;
            float w = layer.size.x / slotCount;
            // Slot centres, e.g. layer width 6 with 3 slots: w = 2 and centres 1, 3, 5.
            float xpos = (0.5f + i) * w;
            slot.xPos = xpos;
            slots[i] = slot;
        }
        _currentSlotIndex = 0;
        tr.parent = layer.tr;
        recalculateSize(slotCount);
    }
    public void recalculateSize(int slotCount)
    {
        float w = layer.size.x / slotCount;
        // Uniform scale that makes the board's bounds exactly one slot wide.
        float scale = w / bounds.width;

        tr.localScale = new Vector3(scale, scale, scale);
        // This offset puts the centre of the bounds over the slot centre and their bottom edge at
        // local y 0. y is the board's scaled height.
        posOffset = new Vector2(-bounds.center.x, -bounds.yMin) * scale;
        y = bounds.height * scale;
        int slot = _currentSlotIndex;
        // Setting -1 makes setSlot see a change, so the board is placed again with the new offset
        // even when it stays on the same slot.
        _currentSlotIndex = -1;
        setSlot(slot);
    }

    public void setSlot(int slot)
    {
        if (_currentSlotIndex != slot)
        {
            _currentSlotIndex = slot;
            tr.localPosition = new Vector2(_currentSlot.xPos, 0) + posOffset;
            _currentSlot.time = slotTimeTolerance;
        }
    }
    public bool isSlotFull(int index)
    {
        return slots[index].isFull;
    }
    private slotData _currentSlot
    {
        get
        {
            return slots[_currentSlotIndex];
        }
    }

    void Update()
    {
        downAnimTime -= Time.deltaTime;
        if (downAnimTime > 0)
        {
            float prog = downAnimTime / DOWN_ANIM_TOTAL_TIME;
            // prog² - prog is never positive and bottoms out at -0.25 when prog is 0.5. The main
            // sprite dips by at most 0.075 of the bounds height, then returns.
            prog = prog * prog - prog;
            main.Tr.localPosition = new Vector3(0, prog * bounds.height * 0.3f, 0);
        }
        else
        {
            main.Tr.localPosition = new Vector3();

        }
        for (int i = 0; i < slots.Length; i++)
        {
            slotData slot = slots[i];
            slot.time -= Time.deltaTime;
        }

        // The slot under the board never decays, so it is always full.
        _currentSlot.time = slotTimeTolerance;
    }

    public int currentSlot
    {
        get { return _currentSlotIndex; }
    }

    internal float getSlotXPos(int slotIndex)
    {
        return slots[slotIndex].xPos;
    }

    internal void fillSlot(int slotIndex, float fillTime)
    {
        // Max means a fill never shortens a timer that is already longer.
        slots[slotIndex].time = Mathf.Max(slots[slotIndex].time, fillTime);
    }

    class slotData
    {
        public float time;
        public float xPos;
        public bool isFull
        {
            get { return time >= 0; }
        }
    }

    internal void playHitAnim()
    {
        hitEffect.Clear(true);
        hitEffect.Play(true);
        downAnimTime = DOWN_ANIM_TOTAL_TIME;
    }
}
