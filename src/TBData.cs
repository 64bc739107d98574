/*
 * Holds imported Toon Boom animation data as a Unity asset: a list of AnimationInfo entries, each
 * parsed from an export string by refresh into one NodeData per node. Each NodeData carries
 * per-frame coordinates, matrices, key frames, pivots and a parent link. initFrames then resolves
 * frame names against a sprite sheet from SpriteSheetManager, and updateRotations fills rotations
 * when simple is set. The asset is loaded once through shared from Resources, which also rebuilds
 * frames for every animation. Players such as TBSAnimation read nodes by index, so node order and
 * parent indices must stay consistent.
 */
using UnityEngine;
using Collections;
using System.Collections.Generic;
using System.IO;
using System;
using Extensions;

using ToomBoomToUnity;

public class TBData : ScriptableObject
{
	/// <summary>
	/// The shared asset is loaded from the Resources path assetFolder/assetName.
	/// </summary>
	public const string assetName = "cash";
	public const string assetFolder = "ToonBoom";
	public const string spritesFolder = "Sprites";

	[Serializable]
	public class AnimationInfoList : ConstantIndexedList<AnimationInfo>
	{
	}

	[Serializable]
	public class AnimationGroupList : ConstantIndexedList<AnimationGroup>
	{
	}

	[Serializable]
	public class AnimationGroup
	{
		public string name;

		public override string ToString()
		{
			return name;
		}
	}

	[SerializeField]
	AnimationInfoList _animations;
	[SerializeField]
	AnimationGroupList _groups;

	/// <summary>
	/// Unlike groups, this getter creates no list; construct and shared call ensureInitialization
	/// to make sure one exists.
	/// </summary>
	public AnimationInfoList animations {
		get {
			return _animations;
		}
	}

	public AnimationGroupList groups {
		get {
			if (_groups == null)
			{
				_groups = new AnimationGroupList();
			}
			return _groups;
		}
	}

	public static string FullSpritesFolder {
		get {
			return assetFolder + "/" + spritesFolder;
		}
	}

	/// <summary>
	/// One imported clip: per-node data built by refresh, the clip's frame range, and the states in
	/// animations that players index into.
	/// </summary>
	[Serializable]
	public class AnimationInfo
	{
		public int group;
		[SerializeField] internal int frameCount;
		[SerializeField] public ToonBoomAnimation.State[] animations;
		[SerializeField] public Quaternion[] rotations;
		[SerializeField] public string name;
		/// <summary>
		/// Passed to SpriteSheetManager.Singelton.getSheet when initFrames resolves frames.
		/// </summary>
		[SerializeField] internal int sheetIndex;
		[SerializeField] public NodeData[] nodes;
		[SerializeField] public int startFrame, endFrame;
		/// <summary>
		/// When set, initFrames builds a Unity Sprite per frame and updateRotations builds a
		/// quaternion per coordinate; otherwise both stay null.
		/// </summary>
		public bool simple;

		public AnimationInfo(string name, string animData, int sheetIndex)
		{
			refresh(name,animData,sheetIndex);
		}
		
		public int SheetIndex {
			get {
				return sheetIndex;
			}
			set {
				sheetIndex = value;
			}
		}

		/// <summary>
		/// Rebuilds everything from animData in order: parse, build nodes in parser sprite order,
		/// link parents by name, scale positions, fill matrix and coordinate tables, then call
		/// initFrames and updateRotations, so the sheet at sheetIndex must already be available.
		/// </summary>
		public void refresh(string name, string animData, int sheetIndex)
		{
			
			this.name = name;
			this.sheetIndex = sheetIndex;

			ToomBoomToUnity.ToomBoomData tbdata = ToomBoomToUnity.ToomBoomParser.parseString(animData);
			// Both ends count, so startFrame 10 and endFrame 29 give 20.
			this.frameCount = tbdata.endFrame-tbdata.startFrame+1;
			this.startFrame = tbdata.startFrame;
			this.endFrame = tbdata.endFrame;	
			
			//build 'nodes' with all the frames of all nodes of the animation
			var sdlookup = new Dictionary<string, ND>();
			this.nodes = new NodeData[tbdata.sprites.Length];
			// Ends up as the originalSize of the last drawable frame read, or (1,1) if there is
			// none; it scales every node's pivot and positions below.
			Vector2 readPixelRatio = new Vector2(1,1);

			for (int i=0; i<tbdata.sprites.Length; i++)
			{
				var sd = tbdata.sprites[i];

#region kind jank but working tasty wild button smashing solution

				NodeData node = new NodeData();
			
				node.name = sd.name;
				node.drawable = sd.hasImage;
				node.pivot = sd.pivot;

				if (node.drawable) 
				{
					node.frameNames = new string[sd.frames.Length];
					node.pivots = new Vector2[sd.frames.Length];

					for (int j =0; j< sd.frames.Length; j++) 
					{
						//READ FROM THE ORIGINAL BIG TEXTURE BECAUSE WE ARE KITIES
						readPixelRatio = sd.frames[j].originalSize;
						node.pivots[j] = sd.frames[j].pivot;

						//pivot is at the center of the image
						node.pivots[j] = node.pivots[j] - sd.frames[j].originalSize*.5f;
						// Makes the pivot relative to the image center and negates y: pivot
						// (30,20) in a 100x60 image becomes (-20,-10), then (-20,10).
						node.pivots[j].y = -node.pivots[j].y;

						// Frames without a name keep an empty entry, which initFrames turns into
						// an empty Frame.
						if (sd.frames[j].name==null || sd.frames[j].name==string.Empty) 
						{
							node.frameNames[j]=string.Empty;
						}
						else 
						{
							// The file extension is appended to form the name that initFrames
							// looks up in the sprite sheet.
							node.frameNames[j] = sd.frames[j].name + "." + tbdata.fileExtension;
						}
					}

					node.keyFrames = new ToonBoomNode.DrawingKeyFrame[sd.frameKeys.Length];
					for (int j =0; j< sd.frameKeys.Length; j++) 
					{
						DrawingKeyFrame dkf = sd.frameKeys[j];
					
						// Drawing indices are 1-based into frames: 0 means no drawing (empty or
						// unmatched name), and a match at position idx gives idx+1 because
						// initFrames reserves slot 0 for an empty Frame.
						int index;
						if (dkf.name==null || dkf.name==string.Empty) 
						{
							index = 0;
						}
						else 
						{
							int idx = 0;
							bool found = false;
							for (;idx<sd.frames.Length;idx++) 
							{
								if (dkf.name == sd.frames[idx].name) 
								{
									found = true;
									break;
								}
							}
							if (found==false) 
							{
								index = 0;
							}
							else 
							{
								index = idx+1;
							}
						}



						// Key times are made relative to the clip start: with startFrame 10, a key
						// at 12 lands on frame 2, matching the zero-based coordinate index used at
						// playback.
						node.keyFrames[j] = new ToonBoomNode.DrawingKeyFrame(dkf.time-tbdata.startFrame, index);
					}
				}
				else 
				{
					node.frameNames = null;
					node.frames = null;
				}
					
				// childCount is counted up in the parent pass below; TBSAnimation uses it to size
				// children lists.
				node.childCount = 0;
				nodes[i] = node;

				ND nodeResult = new ND(node,sd,i);
				// A later node with the same name replaces an earlier one in this lookup.
				sdlookup[node.name] = nodeResult;
			}

			// Runs once every name is known: nodes whose parent name is empty or not found become
			// roots (-1); the others store the parent's index and raise its childCount.
			foreach (var p in sdlookup) {
				var parentName = p.Value.data.parent;
				if (parentName == null || parentName == string.Empty || !sdlookup.ContainsKey(parentName))
				{
					p.Value.node.parent = -1;
				} else {
					var parentnode = sdlookup[parentName];
					p.Value.node.parent = parentnode.index;
					parentnode.node.childCount++;
				}
			}

#endregion

			//fuck it we build jank
			int bakedMatrices = 0;
			int totalMatrices = 0;
			foreach (var p in sdlookup) {
				var sd = p.Value.data;
				var nd = p.Value.node;
				

				// Scales the pivot and each position by readPixelRatio over scene size times 100;
				// a ratio of 200 with sceneWidth 4 multiplies x by 0.5.
				nd.pivot.x *= readPixelRatio.x/(tbdata.sceneWidth*100);
				nd.pivot.y *= readPixelRatio.y/(tbdata.sceneHeight*100);
				
				foreach (Coordinates coord in sd.coordinates) {
					coord.Pos_x *= readPixelRatio.x/(tbdata.sceneWidth*100);
					coord.Pos_y *= readPixelRatio.y/(tbdata.sceneHeight*100);
				}

				// Each table gets one extra slot that repeats entry 0, so playback can read
				// frame+1 at the last frame and interpolate back to the first.
				nd.matrices = new Matrix4x4[sd.coordinates.Length+1];
				nd.multiplayers = new float[nd.matrices.Length];
				nd.coordinates = new Coordinates[sd.coordinates.Length+1];

				//fuck it we build jank
				for (int i = 0; i < sd.coordinates.Length; ++i)
				{
					// Compares each coordinate with the next, wrapping the last one to the first.
					int j = (i+1)%sd.coordinates.Length;
					float diffR = sd.coordinates[j].rotation - sd.coordinates[i].rotation;
					float diffSk = sd.coordinates[j].skew - sd.coordinates[i].skew;
					// A step with a large rotation or skew change gets -1; otherwise the cube of
					// epsilon is stored and counted as baked. A rotation change of 30 with no skew
					// change gives 0.4, stored as 0.064; a rotation change of 120 gives 1.6,
					// stored as -1.
					float epsilon = Mathf.Abs(diffR)/ 75f + Mathf.Abs(diffSk)/ 135.1f;
					nd.coordinates[i] = sd.coordinates[i];
					if (epsilon > 1.2F)
					{
						nd.multiplayers[i] = -1;
					}
					else
					{
						nd.multiplayers[i] = epsilon*epsilon*epsilon;
						bakedMatrices++;
					}
					totalMatrices++;
					nd.matrices[i] = sd.coordinates[i].matrix;
				}
				
				nd.matrices[nd.matrices.Length-1] = nd.matrices[0];
				nd.coordinates[nd.matrices.Length-1] = nd.coordinates[0];

			}

			initFrames();
			updateRotations();
			
			// Logs how many steps got -1 out of the total.
			Debug.Log((totalMatrices-bakedMatrices) + "/" + totalMatrices);
		}


		//if 'simple'
		public void updateRotations() 
		{
			// Builds one z rotation per coordinate entry, wrap slot included, for every node when
			// simple; otherwise clears them. It reads the coordinates built by refresh.
			if (simple) 
			{
				for(int i=0;i<nodes.Length;i++) {
					nodes[i].rotations = new Quaternion[nodes[i].coordinates.Length];
					for (int j=0;j<nodes[i].coordinates.Length;j++) {
						Coordinates coord = nodes[i].coordinates[j];
						nodes[i].rotations[j] = MonoBehaviourExtension.QuaternionFromZ(coord.Angle_z);
					}
				}
			} 
			else 
			{
				for(int i=0;i<nodes.Length;i++) {
					nodes[i].rotations = null;
				}
			}
		}

		

		/// <summary>
		/// Resolves frame names into Frame objects from the sheet at sheetIndex for drawable nodes.
		/// frames has one more slot than frameNames: slot 0 is an empty Frame matching key-frame
		/// index 0, and name j lands in slot j+1. Each frame's anchor is shifted by its pivot. When
		/// simple, unitySprites mirrors frames with generated sprites, while slot 0 and unnamed
		/// frames stay null.
		/// </summary>
		internal void initFrames() {
			SpriteSheet ss = SpriteSheetManager.Singelton.getSheet(sheetIndex);
			if (simple) {
			}
			for (int i =0; i< nodes.Length;i++) {
				NodeData node = nodes[i];

				if (node.drawable) 
				{
					node.frames = new Frame[node.frameNames.Length+1];
					if (simple) 
					{
						node.unitySprites = new UnityEngine.Sprite[node.frames.Length];
					}
					else
					{
						node.unitySprites = null;
					}
					node.frames[0] = new Frame();
					if (simple) 
					{
					}
					for (int j = 0; j < node.frameNames.Length; j++) 
					{
						var fn = node.frameNames[j];
						if (fn==null || fn.Length <= 0) 
						{
							node.frames[j+1] = new Frame();
						}
						else 
						{
							node.frames[j+1] = new Frame(ss.getFrame(fn));
							node.frames[j+1].anchor -= node.pivots[j];
							if (simple) 
							{
								node.unitySprites[j+1] = node.frames[j+1].generateUnitySprite(ss);
							}
						}
					}
					
					
				}
			}
		}

		

		
		/// <summary>
		/// Gives any node whose pivots array is missing or shorter than frameNames a zeroed array
		/// of that length, and reports whether any node was changed.
		/// </summary>
		public bool ensurePivots() {
			bool res = false;
			for (int n=0; n<nodes.Length;n++) 
			{
				var nn = nodes[n];
				if (nn.pivots == null || nn.pivots.Length<nn.frameNames.getLength()) 
				{
					res = true;
					nn.pivots = new Vector2[nn.frameNames.getLength()];
					for (int i=0;i<nn.pivots.Length;i++) 
					{
						nn.pivots[i] = new Vector2(0,0);
					}
				}
			}
			return res;
		}

		public override string ToString()
		{
			return name;
		}
	}

	/// <summary>
	/// Bundles a node's NodeData, its parser data and its position in nodes for the name lookup in
	/// refresh.
	/// </summary>
	private class ND {

		public ND(NodeData node, ToomBoomToUnity.SpriteData data, int index) {
			this.node = node;
			this.data = data;
			this.index = index;
		}

		public ToomBoomToUnity.SpriteData data;
		public NodeData node;
		public int index;
	}

	/// <summary>
	/// coordinates, matrices and multiplayers hold one entry per frame plus the wrap slot; frames
	/// and unitySprites hold frameNames.Length+1 entries with slot 0 empty; pivots hold one entry
	/// per frame name; parent is an index into the owning nodes array, or -1.
	/// </summary>
	[Serializable]
	public class NodeData {
		[SerializeField] internal Matrix4x4[] matrices;
		[SerializeField] internal Quaternion[] rotations;
		[SerializeField] internal float[] multiplayers;
		//frames:
		[SerializeField] public Frame[] frames;
		[SerializeField] public string[] frameNames;
		[SerializeField] public UnityEngine.Sprite[] unitySprites;

		[SerializeField] internal Vector2[] pivots; //pivot for each frame
		[SerializeField] internal Vector2 pivot;	//pivot of a drawing in general
		[SerializeField] internal ToonBoomNode.DrawingKeyFrame[] keyFrames;
		[SerializeField] internal Coordinates[] coordinates;
		[SerializeField] internal int parent;
		[SerializeField] internal string name;
		[SerializeField] internal bool drawable;
		[SerializeField] internal int childCount;
	}

	/// <summary>
	/// Creates a fresh instance with an empty animation list.
	/// </summary>
	public static TBData construct()
	{
		var tbdata = ScriptableObject.CreateInstance<TBData>();
		tbdata.ensureInitialization();
		return tbdata;
	}

	void ensureInitialization ()
	{
		var tb = this;

		if (tb._animations == null)
		{
			tb._animations = new AnimationInfoList();
		}
	}

	/// <summary>
	/// Unity's null test on this field also treats a destroyed instance as missing, so the asset is
	/// loaded again.
	/// </summary>
	static TBData _shared;

	public static TBData shared {
		get {
			if (!_shared) {
				// Loads from Resources at ToonBoom/cash. On success it makes sure the list exists
				// and reruns initFrames on every animation, so frames and sprites match the
				// current sprite sheets. If loading fails, null is returned and the next access
				// tries again.
				_shared = (TBData)Resources.Load(Path.Combine(assetFolder + "/",assetName));
				if (_shared) {
					_shared.ensureInitialization();
					foreach (var p in _shared._animations) {
						p.Value.initFrames();
					}
				}
			}
			return _shared;
		}
	}

	
	

}
