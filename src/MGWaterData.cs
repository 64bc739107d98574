/*
 * Holds the list of water types, loaded from Resources at RESOURCE_PATH on first Shared access and
 * cached; loading writes each entry's renderQueue into its material. A failed load leaves shared
 * null, so the next access tries again. construct makes an empty in-memory instance that skips
 * that step.
 */
using UnityEngine;

public class MGWaterData : ScriptableObject
{
	[System.Serializable]
	public class WaterInfoList : Collections.ConstantIndexedList<WaterInfo> {}

	[System.Serializable]
	public class WaterInfo
	{
		public string name;
		public ParticleSystem splash;
		public ParticleSystem airBubles;
		public Material sharedMaterial;
		public int renderQueue = 2980;

		public float defaultTextureScale = 1f;
		public float defaultPieceLength = 0.5f;
		public float defaultMaxAmplitude = 1f;
		public float defaultMaxVelocityTimesMass = 15f;

		public float defaultDrag;
		public float defaultAttack;
		public float defaultTopTextureScale;

		public override string ToString()
		{
			return name;
		}

		/// <summary>
		/// The material is shared, so every renderer using it gets this render queue.
		/// </summary>
		public void refreshMaterial()
		{
			sharedMaterial.renderQueue = renderQueue;
		}
	}

	public const string RESOURCE_PATH = "Shared/Waters";
	private static MGWaterData shared;
	public static MGWaterData Shared
	{
		get
		{
			if (shared == null)
			{
				shared = (MGWaterData)Resources.Load(RESOURCE_PATH);
				if(shared)
				{
					shared.updateDatas();
				}
			}
			return shared;
		}
	}
	
	void updateDatas()
	{
		foreach(var kv in waterInfos)
		{
			kv.Value.refreshMaterial();
		}
	}

	public WaterInfoList waterInfos;

	public static MGWaterData construct()
	{
		var data = MGWaterData.CreateInstance<MGWaterData>();
		data.waterInfos = new WaterInfoList();
		
		return data;
	}
}
