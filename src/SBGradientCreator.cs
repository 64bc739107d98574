/*
 * Generator that offers a named array of GradientGenerator entries as background items. Each index
 * yields the transform built by that entry's generateObject, wrapped in an item whose setColor
 * does nothing, so item and group colors never tint gradients. prepare refreshes the mesh of every
 * entry.
 */
using UnityEngine;

public class SBGradientCreator : MonoBehaviour, SBItemGeneratorInterface
{
	[SerializeField]
	public NamedGenerator[] generators;
	
	public SBItemInterface generateItem (int index)
	{
		NamedGenerator g = generators[index];
		var tr = g.generator.generateObject();
		return new SBItemImpl()
		{
			Tr = tr
		};
	}
	
	public string getItemName (int index)
	{
		return generators[index].name;
	}
	
	public int itemCount {
		get {
			return CommonCollections.getLength(generators);
		}
	}
	
	public void prepare()
	{
		for(int i = 0, k = itemCount; i < k; i++)
		{
			var gg = generators[i];
			gg.generator.refreshMesh();
		}
	}
	
	[System.Serializable]
	public class NamedGenerator{
		public GradientGenerator generator;
		public string name;
	}
	
	private class SBItemImpl : SBItemInterface
	{
		public void prepare()
		{
			
		}

		public void setColor(Color color){
		}
		
		public Transform Tr {
			get;
			set;
		}
	}
}
