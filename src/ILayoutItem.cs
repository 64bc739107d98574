/*
 * Exposes a LayoutItemData value that can be read and replaced.
 */
using UnityEngine;



public interface ILayoutItem {
    LayoutItemData Data {get;set;}
}
