/*
 * Draws a strip of quads between consecutive dots. Each quad drops from the dot line straight down
 * to the object's y position. Dots are scaled by lossyScale.x and offset by the position, and
 * construct builds a new GameObject carrying this sprite.
 */
using UnityEngine;

public class WavyBackgroundSprite : Sprite {
    [SerializeField]
    Vector3[] dots;

    public Vector3[] Dots {
        get { return dots; }
        set {
            dots = value;
            // A null or empty array is replaced by one point, so PictureCount becomes 0.
            if (dots == null || dots.Length < 1) {
                dots = new Vector3[1];
            }
        }
    }

    /// <summary>
    /// Creates a GameObject named "wavy" and sets its sheet index, frame and dots through their
    /// properties.
    /// </summary>
    public static WavyBackgroundSprite construct(int sheetIndex, Frame frame, Vector3[] dots) {
        GameObject go = new GameObject("wavy");
        WavyBackgroundSprite sprite = go.AddComponent<WavyBackgroundSprite>();
        sprite.SheetIndex = sheetIndex;
        sprite.Frame = frame;
        sprite.Dots = dots;
        return sprite;
    }

    public override int PictureCount {
        // One quad per pair of neighbouring dots.
        get { return dots.Length - 1; }
    }

    public override int draw(SpriteSheet.DynamicArray<Vector3> verts, SpriteSheet.DynamicArray<Vector2> uv, SpriteSheet.DynamicArray<Color> colors, int index) {
        if (!thisTransform) {
            return index;
        }
        Vector2 topLeft = frame.topLeft;
        // Pulls the UVs in by one pixel on each side, so neighbouring atlas frames do not bleed
        // into the strip.
        topLeft.x++;
        Vector2 bottomRight = frame.bottomRight;
        bottomRight.x--;
        topLeft = Sheet.multiplyUv(topLeft);
        bottomRight = Sheet.multiplyUv(bottomRight);
        Vector3 scale = thisTransform.lossyScale;
        Vector3 position = thisTransform.position;
        for (int pictures = PictureCount, i = 0; i < pictures; i++) {
            int ind = index * 4;
            // Only scale.x is used: dot (1, 2, 0) with scale.x 2 at position (10, 0, 0) becomes
            // (12, 4, 0).
            Vector3 start = dots[i] * scale.x + position;
            Vector3 end = dots[i + 1] * scale.x + position;
            verts[ind] = start;
            // The lower corners keep x and z but take the object's y, so the quad fills down to
            // the base line.
            verts[ind + 1] = new Vector3(start.x, position.y, start.z);
            verts[ind + 3] = end;
            verts[ind + 2] = new Vector3(end.x, position.y, end.z);
            uv[ind + 3] = new Vector2(topLeft.x, topLeft.y);
            uv[ind] = new Vector2(bottomRight.x, topLeft.y);
            uv[ind + 2] = new Vector2(topLeft.x, bottomRight.y);
            uv[ind + 1] = new Vector2(bottomRight.x, bottomRight.y);
            colors[ind] = color;
            colors[ind + 1] = color;
            colors[ind + 2] = color;
            colors[ind + 3] = color;
            index++;
        }
        return index;
    }
}
