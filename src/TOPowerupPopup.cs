/*
 * Pre-level popup that lists the powerups allowed in the level's mode as buttons and lets the
 * player buy uses before playing. prepareForLevel rebuilds a PowerupSelection with one
 * PowerupUsage per shown type and stores each usage in its button's pocket. A click raises that
 * usage up to the type's maxUsage and charges through tryChangeMoney. play saves progress and
 * hands the selection to onSelect.
 */
using UnityEngine;
using System.Collections.Generic;

public class TOPowerupPopup : MonoBehaviour {
    public UIWidget widget;
    public UIGrid grid;
    public TOMultyTextButton buttonRes;
    List<TOTextButton> buttons;
    Transform gridTr;
    /// <summary>
    /// Receives the negative price to charge, and returning false cancels the pick; when it is
    /// unset, picks cost nothing.
    /// </summary>
    public System.Func<int, bool> tryChangeMoney;
    IAction lastAction;
    PowerupSelection powerupSelection;
    System.Action<PowerupSelection> onSelect;
    public UILabel levelName;

	void Awake () {
        buttonRes.gameObject.SetActive(false);
        gridTr = grid.transform;                
	}

    public void prepareForLevel(TOLevelData level, 
        System.Action<PowerupSelection> onSelect) {
        if(level.isSurvival) {
            levelName.text = "Endless";
        }
        else {
            // levelID counts from 0, so levelID 0 shows "Challenge: 1".
            levelName.text = "Challenge: " + (level.levelID + 1);
        }
        this.onSelect = onSelect;
        // The selection object is reused across levels, and only its usages are cleared.
        if(powerupSelection == null) {
            powerupSelection = new PowerupSelection();
        }
        else {
            powerupSelection.usages.Clear();
        }        
        clearButtones();
        var availability = level.isSurvival ? TOPowerupData.Availability.Survival : TOPowerupData.Availability.NormalGame;
        var dataList = ResourceCash.Cash.Trioo_Shared__powerup_types_prefab_TOPowerupData;
        gridTr = grid.transform;
        foreach(var pair in dataList.types) {            
            // A type is shown when its flags share a bit with the mode; for example, the default 3
            // matches NormalGame, which is 2.
            if( (pair.Value.availability & availability) != 0) {
                var usage = new PowerupUsage();
                // Keys from the type list become the ids that typeForId looks up later.
                usage.powerupId = pair.Key;
                usage.usedAmount = 0;
                powerupSelection.usages.Add(usage);
                var button = instantiateButton();
                button.button.normalSprite = pair.Value.spriteName;
                buttons.Add(button);
                button.pocket = usage;
                button.onclick = powerupSelected;
                // The char cast turns orderId into a single character, so orderId 65 names the
                // button "A_button".
                button.name = (char)pair.Value.orderId + "_button";
                refreshcountLabel(button, usage);
                button.label.text = "" + pair.Value.price;
                button.labels[1].text = pair.Value.name;
            }
        }

        grid.repositionNow = true;

        // Premium players get the powerup with id 0 once for free, if the level offers it.
        if(TOProgress.PremiumMode) {
            for(int i=0; i<buttons.Count; i++) {
                var usage = (PowerupUsage) buttons[i].pocket;
                if(usage.powerupId == 0) {
                    powerupSelected(buttons[i], true);
                    return;
                }
            }
        }
    }

    void refreshcountLabel(TOMultyTextButton button, PowerupUsage usage) {
        var count = usage.usedAmount;
        // Zero uses show nothing, and three uses show "x3".
        if(count == 0) button.labels[0].text = "";
        else {
            button.labels[0].text = "x"+count;
        }
    }

    TOPowerupData.PowerupType typeForId(int id) {
        var dataList = ResourceCash.Cash.Trioo_Shared__powerup_types_prefab_TOPowerupData;
        // id must be a key of the type list, such as a powerupId stored by prepareForLevel.
        return dataList.types[id];
    }

    void powerupSelected(TOTextButton obj) {
        powerupSelected(obj, false);
    }

    void powerupSelected(TOTextButton obj, bool forFree) {
        
        var usage = (PowerupUsage) obj.pocket;
        var type = typeForId(usage.powerupId);
        // Once usedAmount reaches maxUsage the button is disabled, so with the default maxUsage of
        // 1 the first pick disables it.
        if(usage.usedAmount < type.maxUsage) {
            // Money is checked before counting, so a failed charge leaves the usage unchanged.
            if(!forFree && tryChangeMoney != null && !tryChangeMoney(-type.price)) return;
            usage.usedAmount++;
            if(usage.usedAmount == type.maxUsage) {
                obj.button.isEnabled = false;
            }
            refreshcountLabel((TOMultyTextButton)obj, usage);
        }

        
    }

    TOMultyTextButton instantiateButton() {
        var w = (TOMultyTextButton) Instantiate(buttonRes);       
        w.gameObject.SetActive(true);
        // Reparenting keeps the world scale, so the local scale is reset to 1.
        w.tr.parent = gridTr;
        w.tr.localScale = new Vector3(1,1,1);
        return w;
    }

    void clearButtones() {
        if (buttons == null) buttons = new List<TOTextButton>();
        else {
            for(int i=0; i<buttons.Count; i++) {
                this.DestroyObj(buttons[i].gameObject);
            }
            buttons.Clear();
        }
    }

    public void play() {
        TOProgress.saveMain();
        if(onSelect != null) onSelect(powerupSelection);
    }

    public void setVisible(bool visible, bool animation) {
        stopLastAction();
        if(!animation) {     
            widget.gameObject.SetActive(visible);
            widget.alpha = 1;      
        }
        else {
            float start, end;
            if(visible) {
                start = 0;
                end = 1;
            }
            else {
                start = 1;
                end = 0;
            }
            widget.gameObject.SetActive(true);
            var aea = new ActionEventAdapter(0.3f, (s,dt,prog,pk)=> {
                   widget.alpha = start + (end-start)*prog;
               });
            lastAction = aea;
            aea.onFinish += (s,a) => {
                // Clears lastAction only if no newer fade has replaced it.
                if(lastAction == aea) {
                    lastAction = null;
                }
                // When showing, the widget stays active at alpha 1; when hiding, it is deactivated
                // after reaching 0.
                if(!visible) widget.gameObject.SetActive(false);
            };
            aea.fire();
       }
    }

    void stopLastAction () {
        if(lastAction != null) {
            lastAction.stop();
            lastAction = null;
        }
    }

    public class PowerupSelection {
        public List<PowerupUsage> usages;

        public PowerupSelection() {
            usages = new List<PowerupUsage>();
        }
    }

    public class PowerupUsage {
        public int powerupId;
        public int usedAmount;
    }
}
