/*
 * Generator that turns an array of sprite entries into background items, either as SBUnitySprite
 * objects on a SpriteRenderer or as SBSprite objects drawn from a sheet. prepare resolves each
 * entry's frame by name from the sheet at sheetIndex, only once until setPreparedFalse clears the
 * flag. An optional SheetSelector hands a z-to-sheet lookup to each generated item, which uses it
 * in its Start.
 */
using System;
using UnityEngine;

public class SBSpriteItemGenerator : MonoBehaviour, SBItemGeneratorInterface
{
    public int sheetIndex;

    public int frontSheetIndex;

    public string Name;

    public SpriteData[] datas;

    public SheetSelector sheetSelector;

    public bool generateUnitySprite;

    public Material unitySpriteMaterial;

    bool prepared;

	/// <summary>
	/// The renderer path needs datas[index].sprite to be set already, for example by initSprite. It
	/// calls prepare before returning because SBUnitySprite.Tr stays null until then, and
	/// generateBackground reads Tr straight away.
	/// </summary>
	public SBItemInterface generateItem(int index)
	{
		if(generateUnitySprite)
		{
			var item = new GameObject("sprite").AddComponent<SBUnitySprite>();
			item.sprite = item.gameObject.AddComponent<SpriteRenderer>();
			item.sprite.sprite = datas[index].sprite;
			if(sheetSelector != null){
				item.getSheetForZ = sheetSelector.getSheetForZ;
			}
			item.prepare();
			return item;
		}
		// The sheet path copies the frame that prepare resolved, so frames are only filled in if
		// prepare ran before this call.
		var sheetItem = new GameObject("sprite").AddComponent<SBSprite>();
		sheetItem.frontSheetIndex = frontSheetIndex;
		sheetItem.SheetIndex = sheetIndex;
		sheetItem.Frame = datas[index].frame;
		if(sheetSelector != null){
			sheetItem.getSheetForZ = sheetSelector.getSheetForZ;
		}
		return sheetItem;
	}

    public void setPreparedFalse()
    {
        prepared = false;
    }

    public string getItemName(int index)
    {
        return datas[index].frameName;
    }

    public int itemCount
    {
        get
        {
            return CommonCollections.getLength(datas);
        }
    }

    public void prepare()
    {
        if(!prepared)
        {
            SpriteSheet sheet = SpriteSheetManager.Singelton.getSheet(sheetIndex);
            for(int i = 0, k = itemCount; i < k; i++)
            {
                var sd = datas[i];
                sd.frame = sheet.getFrame(sd.frameName);
            }
            prepared = true;
        }
    }
	
	public override string ToString()
	{
		return Name;
	}

    [Serializable]
    public class SpriteData
    {
        public string frameName;

        public Frame frame;

        public UnityEngine.Sprite sprite;

        public SpriteData()
        {
            reset();
        }

        public void reset()
        {
            frameName = string.Empty;
            frame = new Frame();
        }

        public void initSprite(SpriteSheet sheet)
        {
            var f = new Frame(frame);
            // Works on a copy so the stored frame keeps its anchor. The anchor y is half the frame
            // height times 100; for example, a size.y of 0.64 gives 32.
            f.anchor = new Vector2(0, f.size.y * 0.5f * 100);
            this.sprite = f.generateUnitySprite(sheet);
        }

        public override string ToString()
        {
            return frameName;
        }
    }

    [SerializeField]
    public class DataList : Collections.ConstantIndexedList<SpriteData>
    {

    }
	
	[Serializable]
	public class SheetSelector
	{
		public int[] sheets;
		public float[] zs;
		/// <summary>
		/// zs must be sorted ascending for BinarySearch, and sheets is indexed in step with it. An
		/// exact match uses its own index. Otherwise ~index gives the first larger entry; for
		/// example, zs {-5, 0, 10} with z 3 picks sheets[2].
		/// </summary>
		public int getSheetForZ(float z){
			var index = System.Array.BinarySearch(zs, z);
			if(index < 0){
				index = ~index;
			}
			return sheets[index];
		}
	}
}
