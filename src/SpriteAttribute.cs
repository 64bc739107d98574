/// <summary>
/// One atlas frame, in pixels. The frame rectangle is trimmed and placed on the sheet at xPos and
/// yPos.
/// </summary>
public class SpriteAttribute {
    public string name;
    public float xPos;
    public float yPos;
    public float width;
    public float height;
    /**
     * xOffset and yOffset are the amount a sprite has to be shifted to align the full undisplaced sprite with the trimmed sprite.
     */
    public float offsetX;
    public float offsetY;
    /**
     * Original width and height of the sprite.
     */
    public float originalWidth;
    public float originalHeight;
}
