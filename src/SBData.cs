/*
 * Asset that holds the background definitions and builds level backgrounds from them. Each
 * Background owns a list of prefab-like resources and a list of generator entries. A
 * LevelBackground refers to one Background by id and to its items by item id, with a position,
 * rotation, scale and color for each group and item. generateBackground turns that data into a
 * root → group → item GameObject hierarchy. Shared loads the asset from Resources on first use and
 * prepares every resource and generator before handing it out.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

public class SBData : ScriptableObject
{
    /// <summary>
    /// Item ids below this value index resourceList directly. Ids at or above it index
    /// resourceGeneratorList after this value is subtracted.
    /// </summary>
    public const int maxResourceItemCount = 1024;

    public const string RESOURCE_FOLDER  = "Shared/StaticBackground";
    public const string RESOURCE_PATH = RESOURCE_FOLDER + "/data";
    static SBData _shared;
    /// <summary>
    /// _shared stays null while the load fails, so the load is tried again on the next access.
    /// prepare runs only after a successful load.
    /// </summary>
    public static SBData Shared {
        get
        {
            if(_shared == null)
            {
                _shared = (SBData)Resources.Load(RESOURCE_PATH);
                if(_shared)
                {
                    _shared.prepare();
                }
            }
            return _shared;
        }
    }

    [Serializable]
    public class Background
    {
        public List<GroupInfo> savedGroups;
        public ItemResourceList resourceList;
        public ItemGeneratorResourceList resourceGeneratorList;
        public string name;
        public Background()
        {
            resourceList = new ItemResourceList();
            resourceGeneratorList = new ItemGeneratorResourceList();
            savedGroups = new List<GroupInfo>();
        }

        /// <summary>
        /// Linear search that returns the first group with a matching name, or -1 when there is
        /// none.
        /// </summary>
        public int indexOf(string groupName)
        {
            for(int i = 0; i < savedGroups.Count; i++)
            {
                if(savedGroups[i].name == groupName)
                {
                    return i;
                }
            }
            return -1;
        }
        public bool hasGroup(string name)
        {
            return indexOf(name) >= 0;
        }

        /// <summary>
        /// Returns false only when Override is false and the name is already taken. It stores a
        /// clone, so later edits to g do not reach the saved group. An existing entry is replaced
        /// in place, which keeps its position in the list, and a new name is appended.
        /// </summary>
        public bool addCopyOfGroup(ItemGroup g, string name, bool Override)
        {
            if(!Override && hasGroup(name))
            {
                return false;
            }
            g = g.clone();
            GroupInfo info = new GroupInfo();
            info.name = name;
            info.group = g;
            int index = indexOf(name);
            if(index >= 0)
            {
                savedGroups[index] = info;
            }else
            {
                savedGroups.Add(info);
            }
            return true;
        }

        public override string ToString()
        {
            return name;
        }

        /// <summary>
        /// Example: id 5 looks up resourceList[5] and instantiates a copy, while id 1030 asks
        /// generator entry 6 for its item. The result is null when the list is missing or the entry
        /// is not found.
        /// </summary>
        public SBItemInterface generateItem(Item item)
        {
            if(item.id < maxResourceItemCount)
            {
                Object res;
                if(resourceList != null && resourceList.tryGetElement(item.id, out res))
                {
                    // The copy is cast to SBItemInterface, so a stored resource whose type does
                    // not implement that interface throws InvalidCastException.
                    return (SBItemInterface)Instantiate(res);
                }
            }else
            {
                ItemGeneratorResource res;
                if(resourceGeneratorList != null && resourceGeneratorList.tryGetElement(item.id - maxResourceItemCount, out res))
                {
                    return res.generator.generateItem(res.itemIndex);
                }
            }
            return null;
        }
    }

    [Serializable]
    public class LevelBackground
    {
        public int backgroundId;
        public ItemGroup[] groups;

        /// <summary>
        /// Deep copy: every group is cloned in turn, and ItemGroup.clone clones its items too.
        /// </summary>
        public LevelBackground clone()
        {
            LevelBackground back = new LevelBackground();
            back.backgroundId = this.backgroundId;
            int len = CommonCollections.getLength(groups);
            back.groups = new ItemGroup[len];
            for(int i = 0; i < len; i++)
            {
                back.groups[i] = groups[i].clone();
            }
            return back;
        }
    }

    [Serializable]
    public class ItemResourceList : Collections.ConstantIndexedList<UnityEngine.Object>
    {
    }

    [Serializable]
    public class ItemGeneratorResource
    {
        /// <summary>
        /// Stored as UnityEngine.Object and cast on each access to generator. A non-null object
        /// that is not a generator makes the cast throw.
        /// </summary>
        public Object /* SBItemGeneratorInterface */ obj;
        public int itemIndex;
        public SBItemGeneratorInterface generator
        {
            get
            {
                return (SBItemGeneratorInterface)obj;
            }
        }

        public override string ToString()
        {
            if(generator != null)
            {
                return generator.getItemName(itemIndex);
            }
            return "null";
        }

        /// <summary>
        /// Two entries are equal when they share the same obj and the same itemIndex. For any other
        /// type, base.Equals gives reference equality.
        /// </summary>
        public override bool Equals (object obj)
        {
            if(obj is ItemGeneratorResource)
            {
                ItemGeneratorResource o = (ItemGeneratorResource)obj;
                return o.obj == this.obj && o.itemIndex == itemIndex;
            }
            return base.Equals(obj);
        }

        /// <summary>
        /// Consistent with Equals, because equal entries always share their itemIndex.
        /// </summary>
        public override int GetHashCode()
        {
            return this.itemIndex;
        }

        public static bool operator == (ItemGeneratorResource a, ItemGeneratorResource b){
            return a.Equals(b);
        }

        public static bool operator != (ItemGeneratorResource a, ItemGeneratorResource b){
            return !(a == b);
        }
    }

    [Serializable]
    public class ItemGeneratorResourceList : Collections.ConstantIndexedList<ItemGeneratorResource>
    {
    }
    [Serializable]
    public class BackgroundList : Collections.ConstantIndexedList<Background>
    {

    }

    [Serializable]
    public class GroupInfo
    {
        public ItemGroup group;
        public string name;

        public override string ToString()
        {
            return name;
        }
    }
    [Serializable]
    public class ItemGroup : Movable
    {
        public Item[] items;
		public string name;
        public Color color = new Color(1, 1, 1, 1);

        /// <summary>
        /// Items are cloned one by one, and a null items array stays null in the copy. The color
        /// and every Movable field are copied by value.
        /// </summary>
        public ItemGroup clone()
        {
            ItemGroup group = new ItemGroup();
            if(items != null)
            {
                group.items = new Item[items.Length];
                for(int i = 0; i < group.items.Length; i++)
                {
                    group.items[i] = items[i].clone();
                }

            }

            group.name = name;
            group.pos = pos;
            group.rot = rot;
            group.realRot = realRot;
            group.scl = scl;
            group.color = color;
            return group;
        }
    }
    [Serializable]
    public class Item : Movable
    {
        public int id;

        /// <summary>
        /// This default is multiplied by the group color in generateBackground. Under a white group
        /// an item therefore shows as (0.5, 0.5, 0.5, 0.5).
        /// </summary>
        public Color color = new Color(0.5f, 0.5f, 0.5f, 0.5f);

        public Item clone()
        {
            return new Item()
            {
                id = id,
                color = color,
                pos = pos,
                realRot = realRot,
                rot = rot,
                scl = scl
            };
        }
    }
    [Serializable]
    public class Movable
    {
        public Vector3 pos;
        public float rot;
        public Quaternion realRot = Quaternion.identity;
        public Vector2 scl = new Vector2(1, 1);

        /// <summary>
        /// The x scale is reused for z. Example: scl (2, 3) gives (2, 3, 2).
        /// </summary>
        public Vector3 scl3D{
            get{
                return new Vector3(scl.x, scl.y, scl.x);
            }
        }
    }

    /// <summary>
    /// Placeholder item that only wraps a bare transform; its prepare and setColor do nothing.
    /// </summary>
    private class SBItemImpl : SBItemInterface
    {
        public void prepare()
        {

        }

        public Transform Tr
        {
            get;
            set;
        }

        public void setColor(Color color)
        {

        }
    }

    /// <summary>
    /// Returns null for null data or for a backgroundId the shared asset does not contain.
    /// Transforms use realRot; the float rot is not read here.
    /// </summary>
    public static Transform generateBackground(LevelBackground background){
        if(background == null){
            return null;
        }
        int id = background.backgroundId;
        Background back;
        if(Shared.backgrounds.tryGetElement(id, out back))
        {
            var root = new GameObject("root");
            var rootTr = root.transform;
            for(int g = 0, len = CommonCollections.getLength(background.groups); g < len; g++)
            {
                ItemGroup gr = background.groups[g];
				var grTr = new GameObject("group_" + g).transform;
				grTr.parent = rootTr;
				grTr.localPosition = gr.pos;
				grTr.localRotation = gr.realRot;
				grTr.localScale = gr.scl3D;
				for(int i = 0, k = CommonCollections.getLength(gr.items); i < k; i++)
				{
					Item item = gr.items[i];
					SBItemInterface res = back.generateItem(item);
					// A missing resource becomes an empty placeholder object, so the rest of the
					// hierarchy still builds in edit mode. In play mode the placeholder is created
					// and an exception is thrown right after.
					if(res == null)
					{
						res = new SBItemImpl()
						{
							Tr = new GameObject(string.Empty).transform
						};
						if(Application.isPlaying){
							throw new System.ExecutionEngineException("missin object res for " + background);
						}
					}
					var Tr = res.Tr;
					Tr.parent = grTr;
					Tr.name = "item_" + i;
					Tr.localPosition = item.pos;
					Tr.localRotation = item.realRot;
					Tr.localScale = item.scl3D;
					// The multiply is component by component. Example: item (0.5, 0.5, 0.5, 0.5)
					// under a group color of (1, 0, 0, 1) gives (0.5, 0, 0, 0.5).
					res.setColor(item.color * gr.color);
				}
            }
            return rootTr;
        }
        return null;
    }

    [UnityEngine.SerializeField]
    public BackgroundList backgrounds;

    /// <summary>
    /// Builds an empty in-memory asset that is not loaded from Resources and not prepared.
    /// </summary>
    public static SBData construct()
    {
        var data = ScriptableObject.CreateInstance<SBData>();
        data.backgrounds = new BackgroundList();
        return data;
    }

    /// <summary>
    /// Every non-null resource is cast to SBItemInterface and prepared. Generators are prepared
    /// once per generator entry that references them; SBSpriteItemGenerator ignores repeat calls
    /// through its prepared flag.
    /// </summary>
    void prepare()
    {
        foreach(var kvB in backgrounds)
        {
            Background background = kvB.Value;

            foreach(var kvr in background.resourceList)
            {
                if(kvr.Value != null)
                {
                    ((SBItemInterface)kvr.Value).prepare();
                }
            }
            HashSet<object> gset = new HashSet<object>();
            foreach(var kvr in background.resourceGeneratorList){
                if(kvr.Value.generator != null && !gset.Contains(kvr.Value.generator))
                {
                    kvr.Value.generator.prepare();
                }
            }
        }
    }
}
