/// <summary>
/// Holds a width and a height as public floats, with no behaviour.
/// </summary>
public class SpriteSheetAttribute {
    public float width;
    public float height;
}
