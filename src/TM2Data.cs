/*
 * Asset that stores tile sets, loaded from Resources on first use of Shared. A TileSet is built
 * from ProjectData in two steps: refresh lays out frame-name lists per side and side image, then
 * updateSheets resolves every name to a frame of one sprite sheet. refresh must come first, since
 * updateSheets walks the sides that refresh builds.
 */
using System;
using UnityEngine;
using Collections;

public class TM2Data : ScriptableObject {
    
	public const string	RESOURCE_PATH = "TilemapV2/data";
    
	private static TM2Data shared = null;
	
	[SerializeField]
	private SetList sets;
	
    
	[Serializable]
	public class MeshInfo {
		
		public Mesh mesh;
		public int instanceId;
	}
	
	[Serializable]
	public class TileSet {
		
		public bool topIsConectedSides = true;
		public string name;
		public float yMoveRate;
        
		public float colliderWidth = 1;
		
		public Vector2 minEdgeOffsets;
		public Vector2 maxEdgeOffsets;
		
		public Align align;
		
		public TileSet (int sheetIndex, tilemapv2generator.ProjectData projectData) {
			
			refresh(projectData);
			updateSheets(sheetIndex);
		}
		
		public override String ToString () {
			return name;
		}
		/// <summary>
		/// Re-resolves every stored frame name against the given sheet, so switching sheets needs
		/// no rebuild of the names.
		/// </summary>
		public void updateSheets (int sheetIndex) {
			this.sheetIndex = sheetIndex;
			var sheet = SpriteSheetManager.Singelton.getSheet(sheetIndex);
			for (int i = 0;i<sides.Length;i++) {
                
				foreach (var list in sides[i].frameLists) {
					for (int j = 0;j<list.frames.Length;j++) {
						list.frames[j].updateFrame(sheet);
					}
				}
			}
		}
		
		public void refresh (tilemapv2generator.ProjectData projectData) {
			name = projectData.name;
			sides = new SideInfo[projectData.sides.Length];
			for (int i = 0;i<sides.Length;i++) {
				var s = projectData.sides[i];
				var sidesInfo = new SideInfo();
				sides[i] = sidesInfo;
				// There is one frame list per entry in the side's imageCounts, and slot j is named
				// after SideImages value j.
				sidesInfo.frameLists = new FrameArray[s.imageCounts.Length];
				for (int j = 0;j<sidesInfo.frameLists.Length;j++) {
					var imageCount = s.imageCounts[j];
					var frameList = new FrameArray();
					sidesInfo.frameLists[j] = frameList;
					frameList.frames = new FrameInfo[imageCount];
					for (int k = 0;k<imageCount;k++) {
						// Example: project grass, side 0, list 1, frame 2 gives
						// grass_north_middle_2.png, with the enum names coming from their
						// ToString.
						var frameName = new System.Text.StringBuilder();
						frameName.Append(projectData.name);
						frameName.Append(tilemapv2generator.ProjectData.nameSeperator);
						frameName.Append((tilemapv2generator.ProjectData.Side)i);
						frameName.Append(tilemapv2generator.ProjectData.nameSeperator);
						frameName.Append((tilemapv2generator.ProjectData.SideImages)j);
						frameName.Append(tilemapv2generator.ProjectData.nameSeperator);
						frameName.Append(k);
						frameName.Append('.');
						frameName.Append(tilemapv2generator.ProjectData.imageExtension);
						frameList.frames[k] = new FrameInfo(frameName.ToString());
					}
				}
			}
		}
		
		public Material middleMaterial;
		public SideInfo[] sides;
		
		public int sheetIndex;
		
		public int colliderLayer;
	}
	
	public enum Align {
		Outer, Middle, Innner
	}
	
	[Serializable]
	public class SideInfo {
		public FrameArray[] frameLists;
	}
	
	[Serializable]
	public class FrameArray {
		public FrameInfo[] frames;
		
		public FrameInfo RandomFrame {
			// Uniform pick, because Range with int bounds excludes the maximum; an empty array
			// throws.
			get {return frames[UnityEngine.Random.Range(0, frames.Length)];}
		}
	}
	
	[Serializable]
	public class FrameInfo {
		
		public Frame frame;
		public string frameName;
		
		public FrameInfo (string frameName) {
			this.frameName = frameName;
		}
		
		public void updateFrame (SpriteSheet sheet) {
			frame = sheet.getFrame(frameName);
		}
	}
    
	[Serializable]
	public class SetList : ConstantIndexedList<TileSet>{}
    
	
	public static TM2Data construct () {
		// Creates an in-memory instance with an empty set list; Shared does not return this
		// instance.
		var _this = ScriptableObject.CreateInstance<TM2Data>();
		_this.sets= new SetList(); 
		return _this;
	}
	
	public static TM2Data Shared {
		get {
			// The Unity bool test also treats a destroyed asset as missing, so the asset is loaded
			// again.
			if (!shared) {
				shared  = (TM2Data)Resources.Load(RESOURCE_PATH);
			}
			return shared;
		}
	}
	
	public SetList Sets {
		get {
			return sets;
		}
	}
}
