/*
 * Turns rope pieces into a river. Start gives each piece a trigger callback that pushes
 * overlapping rigidbodies along the piece's down direction, and Update scrolls the skin texture at
 * a rate set by flowSpeed.
 */
using UnityEngine;

public class MGRiver : MGRope {
	public float flowSpeed;
	public float flowPower;
	float mul;

	void Start () {
		var pieceCount = CommonCollections.getLength(pieces);

        MGRopeData.RopeInfo ropeInfo;
        // If the lookup fails, mul stays 0 and the texture does not scroll.
        if (MGRopeData.Shared.ropeInfos.tryGetElement(RopeResourceID, out ropeInfo)) {
            mul = ropeInfo.textureTileScale;
        }
		for(int i=0;i<pieceCount;i+=1) {
			var pc = pieces[i];
			var notifier = pc.tr.gameObject.AddComponent<Trigger2DNotifier>();
			notifier.TriggerStayAction = (Collider2D coll)=> {
				var rb = coll.attachedRigidbody;
				if(rb) {
					var vel = rb.velocity;
					var lclDivection = (Vector2)(-pc.tr.up);
					var velOnLocalDirection = Vector2.Dot(vel,lclDivection);
					var restOfVelocity = flowSpeed-velOnLocalDirection;
					var lclHorDir= new Vector2(lclDivection.y,-lclDivection.x);
					// Adds a random sideways part between -0.5 and 0.5 of the perpendicular.
					lclHorDir*=(Random.value-0.5f)*1;
					lclDivection+=lclHorDir;
					// With positive flow, the push stops once the body reaches flowSpeed. With
					// negative flow, the reversed push applies while the body's speed along the
					// direction is at least flowSpeed.
					if(restOfVelocity>0) {
						if(flowSpeed>0)
							coll.attachedRigidbody.AddForce(lclDivection*flowPower);
					}
						else if(flowSpeed<0)coll.attachedRigidbody.AddForce(-lclDivection*flowPower);
				}
			};
		}
	}
	
	void Update() {
		if(Application.isPlaying){
			if(Skin && Skin.isVisible) {
				var offset = Skin.material.mainTextureOffset; 
				offset.y  += mul*flowSpeed*Time.deltaTime/TextureScale;
				Skin.material.mainTextureOffset = offset;
	        }
		}
    }

}
