/*
 * Builds a paged grid of level buttons for the challenge levels and lets the player pick one.
 * Start clones a hidden button template into one inner grid per page, each page holding
 * v_elementCount times h_elementCount cells, and hides cells past the last level. refreshEnableds
 * colors and enables buttons against the unlocked level, using the same running index in which the
 * pages were filled. A click reads the level index stored on the button and hands that level to
 * the game menu.
 */
using UnityEngine;

public class TOChallengesMenu : TOMenuPanel
{
    public TOTextButton buttonRes;
    int currentPage = 0;

    public UIPanel levelsParent;
    public UIGrid grid, innerGridRes;
    Transform gridTr;

    public UISprite rightButton, leftButton;

    public int v_elementCount = 3;
    public int h_elementCount = 6;
    TOTextButton[][] buttons;
    void Start()
    {
        // The templates are hidden so only their clones show; each clone is activated explicitly
        // after instantiation.
        buttonRes.gameObject.SetActive(false);
        innerGridRes.gameObject.SetActive(false);
        gridTr = grid.transform;

        // Jagged array with one row per page, each row filled in level order, so button [p][i]
        // stands for level p * itemCountPerPage + i.
        this.buttons = new TOTextButton[pageCount][];
        var scrollPanelSize = levelsParent.GetViewSize();
        // Each outer grid cell is one whole page sized to the scroll view, and inner cells split
        // it into h_elementCount columns by v_elementCount rows; a 600 by 300 view with 6 by 3
        // gives 100 by 100 cells.
        grid.cellWidth = scrollPanelSize.x;
        grid.cellHeight = scrollPanelSize.y;
        var cellDims = new Vector2(scrollPanelSize.x / h_elementCount, scrollPanelSize.y / v_elementCount);
        for (int i = 0; i < pageCount; i++)
        {
            this.buttons[i] = new TOTextButton[itemCountPerPage];
            instantiateInnerGrid(i, cellDims, this.buttons[i]);
        }
        grid.repositionNow = true;
        // If opening ran before Start, buttons was still null and that refresh did nothing, so the
        // colors are applied here once the buttons exist.
        this.refreshEnableds();
    }


    private UIGrid instantiateInnerGrid(int index, Vector2 cellDims, TOTextButton[] arrayToFill)
    {
        var ret = (UIGrid)Instantiate(innerGridRes);
        ret.gameObject.SetActive(true);
        ret.name = ((char)index) + "_page";
        var innerGridTr = ret.transform;
        innerGridTr.parent = gridTr;
        innerGridTr.localScale = new Vector3(1, 1, 1);
        ret.cellWidth = cellDims.x;
        ret.cellHeight = cellDims.y;
        // maxPerLine wraps the inner grid after h_elementCount buttons, forming the rows.
        ret.maxPerLine = h_elementCount;

        int offset = index * itemCountPerPage;
        int count = levels.levels.Length;
        for (int i = 0; i < itemCountPerPage; i++)
        {
            int currentIndex = offset + i;
            arrayToFill[i] = instantiateButton(currentIndex, innerGridTr);
            // Every page gets a full set of buttons, and those past the level count are created
            // but hidden; with 20 levels and 18 per page, page 1 holds indexes 18 to 35 and only
            // 18 and 19 stay visible.
            if (currentIndex >= count)
                arrayToFill[i].gameObject.SetActive(false);

        }

        ret.repositionNow = true;
        return ret;
    }

    public void rightAction()
    {
        // Stops at the last page, as leftAction stops at page 0.
        if (currentPage >= pageCount - 1)
            return;
        setPage(currentPage + 1);
    }

    public void leftAction()
    {
        if (currentPage == 0)
            return;
        setPage(currentPage - 1);

    }
    public override void opening(AnimArgs args)
    {
        base.opening(args);
        currentPage = -1;
        setPage(0);

        refreshEnableds();

    }

    public void refreshEnableds()
    {
        if (buttons != null)
        {
            // index runs across all pages in creation order, so it equals each button's level
            // index, hidden buttons included.
            var index = 0;
            var maxUnlockedLevel = TOProgress.UnlockedLevel;
            for (int i = 0; i < buttons.Length; i++)
            {
                foreach (var button in buttons[i])
                {
                    // Only the button whose index equals UnlockedLevel is tinted blue; with
                    // UnlockedLevel 4, buttons 0 to 3 are white and enabled, 4 is blue and
                    // enabled, and 5 onward are disabled.
                    button.button.defaultColor = index == maxUnlockedLevel ? (Color)(new Color32(0, 181, 255, 255)) : new Color32(255, 255, 255, 255);
                    button.button.isEnabled = index <= maxUnlockedLevel;
                    index++;
                }
            }
        }
    }
    private void setPage(int index)
    {
    }

    int pageCount
    {
        get
        {
            int itemCount = levels.levels.Length;
            // Ceiling division: with 18 per page, 36 levels give 35 / 18 + 1 = 2 pages and 37 give
            // 3; zero levels still give 1 because integer division truncates toward zero.
            return (itemCount - 1) / itemCountPerPage + 1;
        }
    }

    int itemCountPerPage
    {
        get
        {
            return v_elementCount * h_elementCount;
        }
    }

    TOTextButton instantiateButton(int index, Transform gridTr)
    {
        var newButton = (TOTextButton)Instantiate(buttonRes);
        newButton.tr.parent = gridTr;
        newButton.tr.localScale = new Vector3(1, 1, 1);
        newButton.name = ((char)index) + "_button";
        newButton.gameObject.SetActive(true);
        // pocket carries the level index back to onClick, while the label shows it one-based.
        newButton.pocket = index;
        newButton.onclick = onClick;
        newButton.label.text = "" + (1 + index);
        return newButton;
    }

    void onClick(TOTextButton button)
    {
        // Only visible buttons can be clicked, and those all hold indexes below the level count.
        int index = (int)button.pocket;
        var gameMenu = manager.gameMenu;
        gameMenu.setLevel(levels.levels[index]);
        this.manager.openMenuWithBlackfade(gameMenu);
    }

    /// <summary>
    /// Read on every access, so pageCount and levelCount follow the shared challenge list.
    /// </summary>
    TOLevelListData levels { get { return TOGameValues.Shared.defaultChallenges; } }
    public int levelCount { get { return levels.levels.Length; } }
}
