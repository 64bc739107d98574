/*
 * Shows remaining lives as heart widgets cloned from a hidden template and arranged by a grid.
 * setCount rebuilds the whole row, and decreasOneWithAnim removes the last heart.
 */
using UnityEngine;
using System.Collections.Generic;

public class TOLeftLifeHud : MonoBehaviour {
    public UIWidget widget;
    public UIWidget hearthWidgetRes;
    public UIGrid grid;
    List<UIWidget> hearths;
    Transform gridtr;

    void Awake() {
        gridtr = grid.transform;
        // The template stays inactive, so only the clones appear in the grid.
        hearthWidgetRes.gameObject.SetActive(false);

    }

    public void setCount(int count) {
        clearHearths();
        for(int i=0; i<count; i++) {
            hearths.Add(instantiateHearth());
        }

        // Asks the grid to lay out the new children.
        grid.repositionNow = true;
    }

    void clearHearths() {
        // The list is created on first use, so there is nothing to destroy the first time.
        if(hearths == null) hearths = new List<UIWidget>();
        else {
            for(int i=0; i<hearths.Count; i++) {
                this.DestroyObj(hearths[i].gameObject);
            }
            hearths.Clear();
        }
    }

    UIWidget instantiateHearth() {
        var widget = (UIWidget) Instantiate(hearthWidgetRes);
        widget.gameObject.SetActive(true);
        var tr = widget.cachedTransform;
        tr.parent = gridtr;
        // Reparenting keeps the world transform, so the local scale is reset to 1 under the grid.
        tr.localScale = new Vector3(1,1,1);
        return widget;
    }


    public bool decreasOneWithAnim() {
        // Returns false when no heart is left or setCount has never run.
        if (hearths == null || hearths.Count == 0) return false;
        else {
            int i=hearths.Count-1;
            UIWidget heart = hearths[i];
            hearths.RemoveAt(i);
            this.DestroyObj(heart.gameObject);
            return true;
        }
    }
}
