/*
 * Text button with extra labels, such as the powerup popup's count and name.
 */
using UnityEngine;

public class TOMultyTextButton : TOTextButton {
    public UILabel[] labels;
}
