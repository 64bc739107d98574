/*
 * Keeps a list of meshes in a ScriptableObject asset. Shared loads that asset from Resources on
 * first use and caches it, while construct builds a new, unsaved instance with an empty list. Each
 * MeshData entry wraps one serialized Mesh and exposes its vertices and a display name.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using UnityEngine;
using UObject = UnityEngine.Object;

public class CustomMeshData : ScriptableObject
{
    public const string ResourcePath = "Shared/CustomMeshes/MD";
    static private CustomMeshData shared;
    public MeshList meshList;

    public CustomMeshData()
    {
    }

    [Serializable]
    public class MeshList : Collections.ConstantIndexedList<MeshData>
    {
    }

    [Serializable]
    public class MeshData
    {
        [SerializeField]
        Mesh mesh;

        public MeshData()
        {
        }

        public Vector3[] vertices
        {
            get
            {
                return mesh.vertices;
            }
        }

        public string name
        {
            get
            {
                // Drops everything up to and including the first underscore, so "12_rock" gives
                // "rock". With no underscore, IndexOf returns -1 and the whole name is kept.
                return mesh.name.Substring(mesh.name.IndexOf("_") + 1);
            }
        }

        public Mesh getMesh()
        {
            return mesh;
        }


        public override string ToString()
        {
            // Unity's object truthiness makes an unassigned or destroyed mesh count as false here.
            if (!getMesh())
                return "offf";
            return name;
        }

        public void setMesh(Mesh mesh)
        {
            this.mesh = mesh;
        }
    }

    public static CustomMeshData Shared
    {
        get
        {
            // The asset is loaded again whenever the cached one is null or destroyed.
            // Resources.Load returns null if nothing is at ResourcePath, so callers can receive
            // null.
            if (!shared)
            {
                shared = (CustomMeshData)Resources.Load(ResourcePath, typeof(CustomMeshData));
            }
            return shared;
        }
    }

    public static CustomMeshData construct()
    {
        var r = ScriptableObject.CreateInstance<CustomMeshData>();
        r.meshList = new CustomMeshData.MeshList();
        return r;
    }
}
