/*
 * A sprite that draws fading copies of its own quad behind it. Every updateInterval fixed steps,
 * FixedUpdate captures the corners from the last draw into pointCash, keeping at most copyCount
 * rounded up. draw writes the cached quads with rising alpha, then the live sprite. PictureCount
 * is the cache size plus one.
 */
using UnityEngine;

public class TrailSprite : Sprite {
    /// <summary>
    /// Its fractional part lowers the alpha of the first copy drawn.
    /// </summary>
    float copyCount;
    int time;
    Queue2<Vector3[]> pointCash = new Queue2<Vector3[]>();
    SpriteSheet.DynamicArray<Vector3> verts = new SpriteSheet.DynamicArray<Vector3>(4, 0.2f, 10);
    SpriteSheet.DynamicArray<Vector2> uv = new SpriteSheet.DynamicArray<Vector2>(4, 0.2f, 10);
    SpriteSheet.DynamicArray<Color> colors = new SpriteSheet.DynamicArray<Color>(4, 0.2f, 10);
    public int updateInterval = 1;

    public float CopyCount {
        get { return copyCount; }
        set { copyCount = value; }
    }

    public override int PictureCount {
        get { return pointCash.Count + 1; }
    }

    Vector3[] generateQuad() {
        return new Vector3[4];
    }

    public override int draw(SpriteSheet.DynamicArray<Vector3> verts, SpriteSheet.DynamicArray<Vector2> uv, SpriteSheet.DynamicArray<Color> colors, int index) {
        int cashCount = pointCash.Count;
        // With an empty cache this divides by zero in float, but the loop below then does not run.
        float alphaStep = color.a / cashCount;
        // For color.a 1, four copies and copyCount 4.5: the step is 0.25, and the alphas are
        // 0.125, 0.375, 0.625 and 0.875.
        float alpha = (copyCount - (int)copyCount) * alphaStep;
        Vector2 topLeft = frame.topLeft;
        Vector2 bottomRight = frame.bottomRight;
        topLeft = Sheet.multiplyUv(topLeft);
        bottomRight = Sheet.multiplyUv(bottomRight);
        Queue2<Vector3[]>.ForwardIterator<Vector3[]> iterator = pointCash.forward();
        while (iterator.hasElement) {
            Vector3[] quad = iterator.getNext();
            int ind = index * 4;
            fillUvs(uv, ind, topLeft, bottomRight);
            Color trailColor = new Color(color.r, color.g, color.b, alpha);
            alpha += alphaStep;
            colors[ind] = trailColor;
            colors[ind + 1] = trailColor;
            colors[ind + 2] = trailColor;
            colors[ind + 3] = trailColor;
            verts[ind] = quad[0];
            verts[ind + 1] = quad[1];
            verts[ind + 2] = quad[2];
            verts[ind + 3] = quad[3];
            index++;
        }
        // Remembers the live sprite's picture slot so its corners can be passed to
        // updateFixedPoints after drawi.
        int spriteIndex = index;
        drawi(verts, uv, colors, index);
        index++;
        if (fixedPoints == null) {
            fixedPoints = generateQuad();
        }
        updateFixedPoints(spriteIndex * 4, verts);
        return index;
    }

    void FixedUpdate() {
        time++;
        // With updateInterval 2 the counter cycles 1, 2, 3, so a capture happens on every second
        // fixed step.
        if (time > updateInterval) {
            time -= updateInterval;
            if (copyCount > 0) {
                Vector3[] quad;
                // Drops the oldest quads to make room. With copyCount 2.5 and 3 cached, one is
                // dropped, so 3 remain after the enqueue.
                while (pointCash.Count >= copyCount) {
                    quad = pointCash.Dequeue();
                }
                // If draw has not run since the last capture, the sprite is drawn into private
                // buffers and that vertex array is cloned. Otherwise the corners from draw are
                // taken and fixedPoints is cleared.
                if (fixedPoints == null) {
                    drawi(verts, uv, colors, 0);
                    quad = (Vector3[])verts.data.Clone();
                    pointCash.Enqueue(quad);
                } else {
                    quad = (Vector3[])fixedPoints.Clone();
                    pointCash.Enqueue(quad);
                    fixedPoints = null;
                }
            } else if (pointCash.Count > 0) {
                pointCash.Dequeue();
            }
        }
    }
}
