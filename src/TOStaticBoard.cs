/*
 * Draws a board piece covering one slot, with a row of health bars inside it. resize scales it to
 * a width, setTopPos places it by its top centre, and setHealth shows as many bars as health or
 * hides the whole piece at zero. Bars are rebuilt only when the maximum health changes.
 */
using UnityEngine;

public class TOStaticBoard : MonoBehaviour
{
    public string frameName;
    public Sprite sprite;
    public Rect bounds, innerBounds;
    public Sprite[] barSprites;
    public int slotIndex;

    int health = 0;

    void Awake()
    {
        sprite.setFrameName(frameName);
    }

    public void resize(float width)
    {
        // Uniform scale from the frame bounds: bounds 200 wide and width 100 give 0.5 on every
        // axis.
        var newScale = width / bounds.width;
        Tr.localScale = new Vector3(newScale, newScale, newScale);
    }

    public void setTopPos(Vector3 pos)
    {
        // Offsets by the bounds' centre x and top so pos marks the top centre; the offset uses the
        // current x scale, so resize must run first.
        var corr = new Vector3(-bounds.center.x, -bounds.yMax, 0);
        corr *= Tr.localScale.x;
        pos += corr;
        Tr.localPosition = pos;
    }

    public void setHealth(int health, int maxHealth)
    {
        this.health = health;
        if (health == 0)
        {
            gameObject.SetActive(false);
            return;
        }
        else
        {
            gameObject.SetActive(true);
        }

        var currentMaxHealth = barSprites.getLength();
        if (currentMaxHealth != maxHealth)
        {
            for (int i = 0; i < currentMaxHealth; i++)
            {
                this.DestroyObj(barSprites[i].gameObject);
            }
            // Bars use the "white.png" frame shrunk by 1 and split innerBounds evenly: width 90
            // with 3 bars gives 30 each, centred at xMin + 15, 45 and 75, each fitted to 90
            // percent of its cell.
            var normalFrame = new Frame(sprite.Sheet.getFrame("white.png"));
            normalFrame.shrinkBy(1);
            barSprites = new Sprite[maxHealth];
            var barWidth = innerBounds.width / maxHealth;
            var leftX = barWidth * 0.5f + innerBounds.xMin;

            for (int i = 0; i < maxHealth; i++)
            {
                var barSprite = instantiateSprite(normalFrame);
                barSprite.fitInto(new Vector2(barWidth, innerBounds.height) * 0.9f, false);
                barSprite.Tr.localPosition = new Vector3(leftX, innerBounds.center.y, 0);
                leftX += barWidth;
                barSprites[i] = barSprite;
            }

        }

        // health must not exceed maxHealth; the first health bars show and the rest hide.
        for (int i = 0; i < health; i++)
        {
            barSprites[i].gameObject.SetActive(true);
        }
        for (int i = health; i < maxHealth; i++)
        {
            barSprites[i].gameObject.SetActive(false);
        }
    }

    Sprite instantiateSprite(Frame barFrame)
    {
        var ret = new GameObject("bar").AddComponent<Sprite>();
        ret.SheetIndex = sprite.SheetIndex;
        ret.Frame = barFrame;
        ret.Tr.parent = Tr;
        return ret;
    }

    public Transform Tr
    {
        get
        {
            return sprite.Tr;
        }
    }

    internal void decreaseHealth()
    {
        // Keeps the current bar count as the maximum, so bars are not rebuilt; going from 1 to 0
        // hides the board.
        setHealth(health - 1, barSprites.Length);
    }

    public bool hasHealth { get { return health > 0; } }
}
