/*
 * Scales a background quad that sits behind a layer at extra depth so that it fills the same view
 * as the layer. It also swaps its texture, either at once or by cross-fading. For the fade, a
 * second renderer shows the old texture and fades out over 0.3 s. bounds gives the mesh's local
 * extents and is used for both the scaling and the editor gizmo.
 */
using UnityEngine;

public class TOGameBackground : MonoBehaviour
{
    public MeshRenderer renderer;
    public MeshRenderer renderer2;
    public Transform tr;
    public Texture2D[] textures;
    public Rect bounds;

    public void setLayer(Layer layer, float extraZ)
    {
        tr.parent = layer.tr;
        Vector2 offset = layer.size * 0.5f / layer.z;
        Vector3 localPos = new Vector3(-offset.x * extraZ, -offset.y * extraZ, extraZ);

        // By similar triangles with the layer at depth layer.z: e.g. z 10, size 20×10, extraZ 5
        // gives reqsize 30×15 and x offset -5, so the plane spans -5..25 and stays centred on the
        // layer's centre at 10.
        Vector2 reqsize = layer.size * ((extraZ + layer.z) / layer.z);
        Vector3 scale = new Vector3(reqsize.x / bounds.width, reqsize.y / bounds.height, 1);
        // Subtracting the scaled bounds minimum puts the mesh's lower-left corner at localPos.
        tr.localPosition = localPos + new Vector3(-bounds.xMin * scale.x, -bounds.yMin * scale.y);
        tr.localScale = scale;
    }

    public void setTextureIndex(int index, bool animation)
    {
        // sharedMaterial changes reach every renderer that uses this material, not only this one.
        renderer.sharedMaterial.color = new Color(1, 1, 1, 1);
        if (!animation)
        {
            renderer.sharedMaterial.mainTexture = textures[index];
            renderer2.gameObject.SetActive(false);
        }
        else
        {
            renderer2.gameObject.SetActive(true);
            renderer2.material.color = new Color(1f, 1, 1, 1);
            // The old texture is copied to the overlay before the main texture is replaced below.
            // The overlay then covers the new image while its alpha goes from 1 to 0.
            renderer2.material.mainTexture = renderer.sharedMaterial.mainTexture;
            ActionEventAdapter aa = new ActionEventAdapter(0.3f, (s, dt, prog, poc) =>
            {
                renderer2.material.color = new Color(1, 1, 1, 1 - prog);
            });
            aa.onFinish += (s, a) =>
            {
                renderer2.gameObject.SetActive(false);
            };
            aa.fire();
            renderer.sharedMaterial.mainTexture = textures[index];
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = new Color(1, 0, 0, 0.4f);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawCube(bounds.center, bounds.size);
        Gizmos.matrix = Matrix4x4.identity;
    }
}
