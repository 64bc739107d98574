/*
 * Static entry points to the shared data asset. They create it, fetch it, and edit its mesh list.
 * Each helper goes through SharedData.shared, so each one needs the asset to load from Resources.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;
using UnityEngine;
using Collections;

namespace TileMap1
{
	public class Common
	{
		public const string SharedDataAssetFolder = "TileMap";
		public const string SharedDataAssetName = "cash";
		
		public static UnityEngine.Object generateSharedData()
		{
			return SharedData.construct();
		}
		
		public static UnityEngine.Object getSharedData()
		{
			return SharedData.shared;
		}
		
		public static void saveMesh(Mesh m, int index)
		{
			// Changes only the mesh of an existing entry; its layer is left unchanged.
			SharedData.shared.meshes[index].mesh = m;
		}
		
		
		/// <summary>
		/// Removes every mesh entry whose layer is null and returns the removed meshes; the meshes
		/// themselves are not destroyed here.
		/// </summary>
		public static List<Mesh> deleteUnusuedMeshes()
		{
			SharedData myData = SharedData.shared;
			List<int> toDelete = new List<int>();
			List<Mesh> returnable = new List<Mesh>();
			
			foreach(KeyValuePair<int, LayerMeshPair> match in myData.meshes)
			{
				if(match.Value.layer == null)
				{
					toDelete.Add(match.Key);
				}
			}
			// Keys are gathered in the first loop and removed in this one, so the list is never
			// changed while it is being enumerated.
			foreach(int key in toDelete)
			{
				returnable.Add(myData.meshes[key].mesh);
				myData.meshes.removeAt(key);
			}
			return returnable;
		}
	}
	public class MeshCash : ScriptableObject
	{
		public const string PATH = "";
	}
}
