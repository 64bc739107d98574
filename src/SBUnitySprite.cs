/*
 * Background item drawn by a SpriteRenderer. Tr is null until prepare caches the transform, and
 * setColor tints the renderer. Start swaps in the material of the sheet that getSheetForZ picks
 * from the world z.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class SBUnitySprite : MonoBehaviour, SBItemInterface {
	
	public SpriteRenderer sprite;
	
	public Transform tr;
	
	[NonSerialized]
	public Func<float, int> getSheetForZ;
	
	public virtual void Start()
	{
		if(getSheetForZ != null){
			var ind = getSheetForZ(Tr.position.z);
			var sheet = SpriteSheetManager.Singelton.getSheet(ind);
			this.sprite.sharedMaterial = sheet.material;
		}
		
	}
	
	public void prepare()
	{
		tr = transform;
	}
	
	public Transform Tr {
		get {
			return tr;
		}
	}

	public void setColor(Color color){
		sprite.color = color;
	}
}
