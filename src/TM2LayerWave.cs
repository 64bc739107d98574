/*
 * Moves one bone per layer point so the layer sways. Each frame, bone i sits at point i shifted in
 * x by the wave curve, and it is rotated by QuaternionFromZ of the colour curve at that shift.
 * Start applies the wave's material and the layer's render queue.
 */
using UnityEngine;
using System.Collections.Generic;

public class TM2LayerWave : TM2LayerExtension {
	
	[System.Serializable]
	public class BoneInfo {
		public Transform tr;
	}
	
	public List<BoneInfo> bones;
	public SkinnedMeshRenderer skin;
	public TM2Layer layer;
	public int waveInfoId;
	
	public TM2WaveData.WaveInfo waveInfo {
		get {
			TM2WaveData.WaveInfo wi;
			TM2WaveData.Shared.waveInfos.tryGetElement(waveInfoId, out wi);
			return wi;
		}
	}
	
	// Use this for initialization
	void Start () {
		if (waveInfo.material != null) {
			skin.sharedMaterial = waveInfo.material;
		}
		// Reading skin.material gives a per-renderer copy, so the queue is set on that copy only.
		skin.material.renderQueue = layer.renderQueue;
		skin.enabled = true;
	}
	
	// Update is called once per frame
	void Update () {
		var tr = layer.tr;
		var p = tr.localPosition;
		var t = Time.time;
		var wavedata = waveInfo;
		var curve = wavedata.waveCurve;
		
		for(int i = 0;i < bones.Count; i++) {
			
			var bone = bones[i];
			
			var lp = layer.Points[i];
			
			var pos = p+lp.pos;
			
			float d = t+(p.y*wavedata.ydelay-pos.x*wavedata.xdelay);
			d*= wavedata.timeMultiplayer;
			
			pos=lp.pos;
			float ev = curve.Evaluate(d);
			pos.x+=ev;
			bone.tr.localPosition = pos;
			bone.tr.localRotation = MonoBehaviourExtension.QuaternionFromZ(wavedata.colorCurve.Evaluate(ev));
		}
		
	}
}
