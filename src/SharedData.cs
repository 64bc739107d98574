/*
 * Holds two serialized lists in one ScriptableObject: tile sets, and meshes paired with their
 * layers. The object is either loaded once from Resources through the static shared property or
 * created in memory by construct. Both routes call ensureInitialization, so neither list is null
 * when callers use it.
 */
using System;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;
using Collections;

[Serializable]
class setlist : ConstantIndexedList<TileMap1.TileSet>
{}

[Serializable]
class meshList : ConstantIndexedList<LayerMeshPair>
{}

[Serializable]
class LayerMeshPair
{
	public LayerMeshPair(Mesh m, TileLayer l)
	{
		mesh = m;
		layer = l;
	}
	public Mesh mesh;
	public TileLayer layer;
}

class SharedData : ScriptableObject {
	[SerializeField]
	meshList _meshes;
	[SerializeField]
	setlist _tileSets;
    public setlist tileSets
	{
		get
		{
			return _tileSets;
		}
	}
	public meshList meshes
	{
		get
		{
			return _meshes;
		}
	}
	/// <summary>
	/// Replaces only missing lists with empty ones; lists that already hold data are kept.
	/// </summary>
	void ensureInitialization()
	{
		var cfg = this;
		if (cfg._meshes == null)
		    cfg._meshes = new meshList();
		if (cfg._tileSets == null)
		    cfg._tileSets = new setlist();
	}
	
	/// <summary>
	/// The new instance is not stored in _shared, so shared still loads from Resources.
	/// </summary>
	internal static SharedData construct() {
	    var shared = CreateInstance<SharedData>();
	    shared.ensureInitialization();
	    return shared;
	}
	static SharedData _shared;
	internal static SharedData shared {
	    get {
	        if (!_shared) {
	            // With the constants in Common the path is "TileMap/cash"; the trailing slash
	            // keeps Path.Combine from adding its own separator.
	            _shared = (SharedData)Resources.Load(Path.Combine( TileMap1.Common.SharedDataAssetFolder + "/", TileMap1.Common.SharedDataAssetName));
	            // If no asset is found, _shared stays null, callers receive null, and the next
	            // read tries again.
	            if (_shared) {
	                _shared.ensureInitialization();
	            }
	        }
	        return _shared;
	    }
	}
}
