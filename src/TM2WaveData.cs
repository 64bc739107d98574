/*
 * Asset listing named wave settings, loaded from Resources on first use of Shared; TM2LayerWave
 * reads a WaveInfo's curves, delays, time multiplier and material by id.
 */
using UnityEngine;

public class TM2WaveData : ScriptableObject {
	
	public const string	RESOURCE_PATH = "TilemapV2/waves";
	
	private static TM2WaveData shared = null;
	
	[System.Serializable]
	public class WaveInfoList : Collections.ConstantIndexedList<WaveInfo> {}
	
	public static TM2WaveData construct () {
		var _this = ScriptableObject.CreateInstance<TM2WaveData>();
		_this.waveInfos = new WaveInfoList();
		return _this;
	}
	
	public static TM2WaveData Shared {
		get {
			if (shared == null) {
				shared = (TM2WaveData)Resources.Load(RESOURCE_PATH);
			}
			return shared;
		}
	}
	
	[System.Serializable]
	public class WaveInfo {
		public AnimationCurve waveCurve;
		public AnimationCurve colorCurve;
		public float timeMultiplayer = 0.1f;
		public float xdelay;
		public float ydelay;
		
		public Material material;
		public string name;
		
		public float velocity {
			// Velocity and xdelay are reciprocals: velocity 5 stores xdelay 0.2, and xdelay 0
			// reads back as infinity.
			get {return 1/xdelay;}
			set {xdelay = 1/value;}
		}
		
		public override string ToString () {
			return name;
		}
	}
	
	[SerializeField]
	public WaveInfoList waveInfos;
}
