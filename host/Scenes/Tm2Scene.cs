/*
 * Acts as the tile map v2 editor: it loads a generator project and a plist sheet, registers fresh
 * TM2Data, TM2WaveData and CustomMeshData assets, and adds one tile set, one wave and one mesh,
 * printing each. The layer, wave and mesh editor are wired to those entries through the indices
 * that addElement returns, so every asset must be registered before its entry is added.
 * AfterFrames reports the skin's state and each bone's position and z rotation.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using tilemapv2generator;

namespace Host
{
	/// <summary>Plays the tile map v2 editor's part: loads a generator project (data.txt) into a TM2Data tile set
	/// against a sheet from the plist; a TM2Layer over four points with a middle child; a TM2LayerWave whose
	/// bones follow a wave curve (keys 0,0.5,0,-0.5,0 at t 0..4, x delay 0.25 per unit, tilt 0.6 rad per unit
	/// of offset); a CustomMeshData holding one mesh shown by a MeshEditor. Each `frames N` prints the bones.</summary>
	[Scene("tm2", "tm2 <project data.txt> <atlas.plist>")]
	public class Tm2Scene : Scene
	{
		public TM2Data.TileSet Set;
		public TM2Layer Layer;
		public TM2LayerWave Wave;
		public MeshEditor Editor;

		public override void Build(string[] args)
		{
			ProjectData project = ProjectData.load(File.ReadAllText(args[0]));
			SpriteSheet sheet = SpritesScene.BuildSheet(args[1]);
			// This registration happens ahead of the first read of TM2Data.Shared on the next
			// line.
			Resources.Register(TM2Data.RESOURCE_PATH, TM2Data.construct());
			int setIndex = TM2Data.Shared.Sets.addElement(new TM2Data.TileSet(sheet.Index, project));
			Set = TM2Data.Shared.Sets[setIndex];
			Console.WriteLine("tile set " + setIndex + " '" + Set + "' on sheet " + Set.sheetIndex);
			// Each index i is cast to ProjectData.Side for its label. A FrameInfo whose frame is
			// null is listed as missing.
			for (int i = 0; i < Set.sides.Length; i++) {
				var names = new List<string>();
				foreach (TM2Data.FrameArray list in Set.sides[i].frameLists)
					foreach (TM2Data.FrameInfo f in list.frames) names.Add(f.frameName + (f.frame == null ? " (missing)" : " (found)"));
				Console.WriteLine("  " + (ProjectData.Side)i + ": " + string.Join(", ", names));
			}

			Layer = new GameObject("strip").AddComponent<TM2Layer>();
			Layer.ensureInit();
			// Queue 3010 puts the edge material at a fixed transparent-range slot, and the layer's
			// renderQueue is printed below.
			Layer.material = new Material(Shader.Find("TileMap/Transparent")) { renderQueue = 3010 };
			Layer.middleMaterial = new Material(Shader.Find("TileMap/Texture"));
			Layer.SetIndex = setIndex;
			// Only the third point is a Cut point; the others use the constructor's default type.
			Layer.Points = new[] { new TM2Layer.Point(new Vector3(0, 0, 0)), new TM2Layer.Point(new Vector3(1, 0.5f, 0)),
				new TM2Layer.Point(new Vector3(2, 0.5f, 0), TM2Layer.PointType.Cut), new TM2Layer.Point(new Vector3(3, 0, 0)) };
			Transform middle = Layer.MRC.transform;
			Console.WriteLine("layer '" + Layer.name + "': tile set '" + Layer.TileSet + "', " + Layer.Points.Length + " points, bounds "
				+ Layer.calculatePointsBounds() + ", render queue " + Layer.renderQueue + ", middle child '" + middle.name + "' at "
				+ middle.localPosition.ToString("F3") + " under '" + middle.parent.name + "'");

			TM2WaveData waves = TM2WaveData.construct();
			Resources.Register(TM2WaveData.RESOURCE_PATH, waves);
			// The colour curve is a straight line from -0.6 at t=-1 to 0.6 at t=1: its slope of
			// (0.6+0.6)/2 = 0.6 matches both key tangents.
			var wave = new TM2WaveData.WaveInfo {
				name = "swell", timeMultiplayer = 1, velocity = 4, material = new Material(Shader.Find("TileMap/Wave")),
				waveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0.5f), new Keyframe(2, 0), new Keyframe(3, -0.5f), new Keyframe(4, 0)),
				colorCurve = new AnimationCurve(new Keyframe(-1, -0.6f, 0.6f, 0.6f), new Keyframe(1, 0.6f, 0.6f, 0.6f)),
			};
			var waveGo = new GameObject("wave");
			Wave = waveGo.AddComponent<TM2LayerWave>();
			Wave.layer = Layer;
			Wave.waveInfoId = waves.waveInfos.addElement(wave);
			Wave.skin = waveGo.AddComponent<SkinnedMeshRenderer>();
			// The skin starts disabled; AfterFrames prints skin.enabled, so any later change shows
			// there.
			Wave.skin.enabled = false;
			Wave.bones = new List<TM2LayerWave.BoneInfo>();
			// There is one bone per layer point, parented to the wave object at that point's
			// position. The four points give bone0 to bone3 at (0,0), (1,0.5), (2,0.5) and (3,0).
			foreach (TM2Layer.Point p in Layer.Points) {
				Transform bone = new GameObject("bone" + Wave.bones.Count).transform;
				bone.parent = waveGo.transform;
				bone.localPosition = p;
				Wave.bones.Add(new TM2LayerWave.BoneInfo { tr = bone });
			}
			Console.WriteLine("wave '" + TM2WaveData.Shared.waveInfos[Wave.waveInfoId] + "' (id " + Wave.waveInfoId + "): "
				+ Wave.bones.Count + " bones, x delay " + wave.xdelay);

			Resources.Register(CustomMeshData.ResourcePath, CustomMeshData.construct());
			// The mesh has three vertices and no triangles; only its name and vertices feed the
			// MeshData.
			var mesh = new Mesh { name = "MD_rock", vertices = new[] { new Vector3(0, 0, 0), new Vector3(1, 0, 0), new Vector3(0.5f, 1, 0) } };
			var data = new CustomMeshData.MeshData();
			data.setMesh(mesh);
			CustomMeshData.MeshList meshes = CustomMeshData.Shared.meshList;
			Editor = new GameObject("mesh editor").AddComponent<MeshEditor>();
			// meshId is the slot addElement returned, and the editor's name and vertices are taken
			// from the same MeshData.
			Editor.meshId = meshes.addElement(data);
			Editor.meshName = data.name;
			Editor.vertices = data.vertices;
			Editor.mf.sharedMesh = data.getMesh();
			Console.WriteLine("custom meshes:");
			// Enumerating the MeshList yields id and MeshData pairs, so the listed keys match
			// Editor.meshId.
			foreach (KeyValuePair<int, CustomMeshData.MeshData> m in meshes)
				Console.WriteLine("  " + m.Key + ": " + m.Value + ", " + m.Value.vertices.Length + " vertices, mesh '" + m.Value.getMesh().name + "'");
			Console.WriteLine("mesh editor: mesh " + Editor.meshId + " '" + Editor.meshName + "', " + Editor.vertices.Length
				+ " vertices, renderer " + (Editor.mr != null) + ", filter mesh '" + Editor.mf.sharedMesh.name + "'");
		}

		public override void AfterFrames(int frames)
		{
			Console.WriteLine("t=" + Time.time.ToString("F3") + " skin enabled " + Wave.skin.enabled + ", material '"
				+ Wave.skin.sharedMaterial.name + "' queue " + Wave.skin.sharedMaterial.renderQueue);
			// getZAngle is in radians, so it is scaled by Rad2Deg before printing.
			for (int i = 0; i < Wave.bones.Count; i++) {
				Transform bone = Wave.bones[i].tr;
				Console.WriteLine("  bone " + i + ": at " + bone.localPosition.ToString("F3") + " rotation z "
					+ (bone.getZAngle() * Mathf.Rad2Deg).ToString("F2") + " deg");
			}
		}
	}
}
