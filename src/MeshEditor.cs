/*
 * Component that holds a mesh name, id and vertex array next to the MeshRenderer and MeshFilter it
 * requires. mr and mf look these up with GetComponent on every access.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Net.Sockets;
using UnityEngine;
using UObject = UnityEngine.Object;

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class MeshEditor : MonoBehaviour
{
    public string meshName;
    public int meshId = -1;
    public Vector3[] vertices = new Vector3[0];

    public MeshRenderer mr
    {
        get
        {
            return GetComponent<MeshRenderer>();
        }
    }

    public MeshFilter mf
    {
        get
        {
            return GetComponent<MeshFilter>();
        }
    }
}
