/*
 * Edit-time helper that shows one level background in the scene. construct either reuses an
 * instance already in the scene or creates a new game object, then stores the background data and
 * the change callback and rebuilds the generated hierarchy under its own transform. The overload
 * that takes an area and a field of view also locks the position, remembers the start position and
 * works out how the visible area widens with depth. notifyDataChanged passes the current
 * background back through the stored callback.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class SBBackgroundEditorBehaviour : MonoBehaviour {

	[NonSerialized]
	public Transform backgrounRoot;

	public Vector3 startPosition;

	public Action<int> onGroupSceneGUI;
	public Action<itemPath> onItemSceneGUI;

	public int selectedGroup;
	public int selectedItem;

	public struct itemPath{
		public int groupIndex;
		public int itemIndex;
		public itemPath(int groupIndex, int itemIndex){
			this.groupIndex = groupIndex;
			this.itemIndex = itemIndex;
		}
	}
	public SBData.LevelBackground background;

	Action<SBData.LevelBackground> dataChanged;

	bool positionLocked;

	public Rect area;

	public Vector2 areaGrowRates;

	/// <summary>
	/// Gives -1 when no background is assigned. The setter does nothing in that case, and it never
	/// rebuilds the hierarchy, so a caller has to call reGenerate to see the new id.
	/// </summary>
	public int BackgroundID{
		get{
			if(background == null){
				return -1;
			}
			return background.backgroundId;
		}
		set{
			if(background != null){
				background.backgroundId = value;
			}
		}
	}

	/// <summary>
	/// tan(fov/2) is the half-height seen per unit of depth, and the width rate uses a fixed 16:9
	/// ratio. For example, with fov 60, tan 30° ≈ 0.577, so the rates are (1.026, 0.577).
	/// </summary>
	public static SBBackgroundEditorBehaviour construct(Transform tr, SBData.LevelBackground back, Action<SBData.LevelBackground> dataChanged, Rect area, float fov){
		SBBackgroundEditorBehaviour beh = construct(tr, back, dataChanged);
		beh.startPosition = tr.localPosition;
		beh.positionLocked = true;
		beh.area = area;
		float tanFov = Mathf.Tan(fov * 0.5f * Mathf.Deg2Rad);
		beh.areaGrowRates = new Vector2(tanFov * 16.0f / 9.0f, tanFov);
		return beh;
	}
                                        
    /// <summary>
    /// positionLocked is reset to false on every call, so it stays true only when the fov overload
    /// sets it afterwards. The world position and rotation of tr are copied into the local position
    /// and rotation of this transform.
    /// </summary>
    public static SBBackgroundEditorBehaviour construct(Transform tr, SBData.LevelBackground back, Action<SBData.LevelBackground> dataChanged){
		Type type = typeof(SBBackgroundEditorBehaviour);
		SBBackgroundEditorBehaviour beh = (SBBackgroundEditorBehaviour)Object.FindObjectOfType(type);
		if(beh == null){
			beh = new GameObject("background editor").AddComponent<SBBackgroundEditorBehaviour>();
		}
        beh.positionLocked = false;
        beh.background = back;
        beh.dataChanged = dataChanged;
		beh.reGenerate ();
		if(tr != null){
			Transform bTr = beh.transform;
			bTr.localPosition = tr.position;
			bTr.localRotation = tr.rotation;
		}
		return beh;
	}

	/// <summary>
	/// Clears the children first, so the old and new hierarchies never coexist. When
	/// SBData.generateBackground returns null (no data or an unknown id), backgrounRoot becomes
	/// null as well.
	/// </summary>
	public void reGenerate(){
        transform.RemoveAllChildren();
		Transform genRoot = generateBackground(background);
		if(genRoot){
			genRoot.parent = transform;
			genRoot.localPosition = new Vector3(0, 0, 0);
		}
		backgrounRoot = genRoot;
	}

	Transform generateBackground(SBData.LevelBackground background){
		return SBData.generateBackground(background);
	}

	public bool PositionLocked {
		get {
			return positionLocked;
		}
	}

	void Start(){
		if(Application.isPlaying){
			this.DestroyObj(this.gameObject);
		}
	}

	public void notifyDataChanged(){
		if(dataChanged != null){
			dataChanged(background);
		}
	}

	internal void rePosition(){

	}
}
