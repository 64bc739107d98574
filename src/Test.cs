/*
 * A scratch component that also runs in the editor. In play mode Start builds a JumpTo toward the
 * origin and fires it. Start then writes 5 and 10 to a memory stream and reads them back with two
 * readers. The readers share the stream position, so the logs show 5 and then 10. Update copies
 * the transform's matrix and c's matrix into public fields each frame.
 */
using System.IO;
using UnityEngine;

[ExecuteInEditMode]
public class Test : MonoBehaviour {
    public Matrix4x4 m;
    [SerializeField]
    ToomBoomToUnity.Coordinates c;
    public Matrix4x4 mc;

    void Start() {
        if (Application.isPlaying) {
            JumpTo jump = new JumpTo(2f, transform, new Vector3(0, 0, 0));
            jump.fire();
        }
        MemoryStream stream = new MemoryStream();
        BinaryWriter writer = new BinaryWriter(stream);
        writer.Write(5);
        writer.Write(10);
        writer.Flush();
        stream.Position = 0;
        BinaryReader reader = new BinaryReader(stream);
        Debug.Log(reader.ReadInt32());
        BinaryReader secondReader = new BinaryReader(stream);
        Debug.Log(secondReader.ReadInt32());
        stream.Close();
    }

    void Update() {
        m = transform.localToWorldMatrix;
        if (c != null) {
            mc = c.matrix;
        }
    }
}
