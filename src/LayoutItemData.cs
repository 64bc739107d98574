using System;

/// <summary>
/// Layout settings carried by a layout item.
/// </summary>
[Serializable]
public class LayoutItemData {
}
