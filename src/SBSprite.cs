/*
 * Sheet-based sprite used as a background item. prepare sets the frame by frameName and the anchor
 * to (0, -0.5). Start sets the anchor again and picks the sheet from the world z: through
 * getSheetForZ when it is set, otherwise frontSheetIndex when z is negative.
 */
using UnityEngine;
using System;

[ExecuteInEditMode]
public class SBSprite : Sprite, SBItemInterface
{
	public string frameName;
	public int frontSheetIndex;

	[NonSerialized]
	public Func<float, int> getSheetForZ;

    new public virtual void Start()
    {
    	anchor = new Vector2(0, -0.5f);
    	if(getSheetForZ != null){
    		SheetIndex = getSheetForZ(Tr.position.z);
    	}else if(Tr.position.z < 0) {
    		SheetIndex = frontSheetIndex;
    	}
    }

	public virtual void prepare()
	{
		setFrameName(frameName);
		anchor = new Vector2(0, -0.5f);
	}
	
	public void setColor(Color color)
	{
		base.color = color;
	}

	Transform SBItemInterface.Tr {
		get {
			return Tr;
		}
	}
}
