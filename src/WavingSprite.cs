/*
 * Draws its frame as `sampling` horizontal strips, one picture each. Each strip edge is shifted
 * sideways by a sine wave whose phase advances with time. Coordinates are scaled down by 100 and
 * then transformed to world space.
 */
using UnityEngine;

public class WavingSprite : Sprite {
    float time;
    public float phaseFrequency;
    public float frequency;
    public float amplitude;
    [SerializeField]
    int sampling;

    public int Sampling {
        get { return sampling; }
        // Clamps to at least 1; Reset and serialization write the field directly and skip this
        // check.
        set { sampling = value < 1 ? 1 : value; }
    }

    void Awake() {
        // A random start phase, so several instances do not wave in step.
        time = Random.Range(0f, 10f);
    }

    public void Reset() {
        phaseFrequency = 1;
        frequency = 2;
        amplitude = 0.2f;
        sampling = 8;
    }

    public override int PictureCount {
        get { return sampling; }
    }

    public override int draw(SpriteSheet.DynamicArray<Vector3> verts, SpriteSheet.DynamicArray<Vector2> uv, SpriteSheet.DynamicArray<Color> colors, int index) {
        // phase is time times 2π, so a phaseFrequency of 1 gives one full cycle per second.
        time += Time.deltaTime * phaseFrequency;
        Matrix4x4 matrix = thisTransform.localToWorldMatrix;
        Frame currentFrame = this.Frame;
        Vector2 size = currentFrame.topLeft - currentFrame.bottomRight;
        Vector2 halfSize = size * 0.5f;
        Vector2 anchorShift = new Vector2(size.x * anchor.x, size.y * anchor.y);
        Vector2 bottomLeft = halfSize + currentFrame.anchor + anchorShift;
        Vector2 topRight = -halfSize + currentFrame.anchor + anchorShift;
        float step = 1f / sampling;
        // One offset per strip edge: with sampling 8 the edges sit at 0, 0.125 … 1, and a
        // frequency of 2 puts two full waves over the height.
        float[] offsets = new float[sampling + 1];
        float waveFactor = 2f * Mathf.PI * frequency;
        float phase = time * 2f * Mathf.PI;
        // Amplitude is measured in frame widths: 0.2 on a frame 100 wide gives ±20 before the
        // division by 100.
        float waveAmplitude = amplitude * size.x;
        for (int i = 0; i <= sampling; i++) {
            float position = step * i;
            offsets[i] = waveAmplitude * Mathf.Sin(waveFactor * position + phase);
        }
        float y = topRight.y;
        float yStep = size.y / sampling;
        float v = currentFrame.topLeft.y;
        float vStep = size.y / sampling;
        int part = 0;
        // Strip `part` spans y to y+yStep. Its lower corners use offsets[part] and its upper
        // corners offsets[part+1], so neighbouring strips share edges. v moves by the same amount
        // so the texture follows.
        while (part < sampling) {
            int ind = index * 4;
            verts[ind + 3] = matrix.MultiplyPoint3x4(new Vector3(bottomLeft.x + offsets[part + 1], y + yStep, 0) / 100f);
            verts[ind + 2] = matrix.MultiplyPoint3x4(new Vector3(topRight.x + offsets[part + 1], y + yStep, 0) / 100f);
            verts[ind + 1] = matrix.MultiplyPoint3x4(new Vector3(topRight.x + offsets[part], y, 0) / 100f);
            // Corners 0 and 1 lie on y and corners 2 and 3 on y+yStep, matching the sheet's
            // triangles (0,1,2) and (0,2,3).
            verts[ind] = matrix.MultiplyPoint3x4(new Vector3(bottomLeft.x + offsets[part], y, 0) / 100f);
            colors[ind] = color;
            colors[ind + 1] = color;
            colors[ind + 2] = color;
            colors[ind + 3] = color;
            uv[ind] = Sheet.multiplyUv(new Vector2(currentFrame.topLeft.x, v));
            uv[ind + 1] = Sheet.multiplyUv(new Vector2(currentFrame.bottomRight.x, v));
            uv[ind + 2] = Sheet.multiplyUv(new Vector2(currentFrame.bottomRight.x, v - vStep));
            uv[ind + 3] = Sheet.multiplyUv(new Vector2(currentFrame.topLeft.x, v - vStep));
            part++;
            index++;
            y += yStep;
            v -= vStep;
        }
        return index;
    }
}
