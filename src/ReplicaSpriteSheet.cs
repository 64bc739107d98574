using System.Collections.Generic;

/// <summary>
/// A second sheet (own material) drawing the frames of an original sheet. Its index is
/// (originalIndex + 1) * 10000 plus its slot among the replica sheets.
/// </summary>
public class ReplicaSpriteSheet : SpriteSheet {
	public int originalIndex;

	protected override int takeIndex() {
		return (originalIndex + 1) * SpriteSheetManager.MAX_SHEET_COUNT + SpriteSheetManager.Singelton.addReplicaSheet(this);
	}

	protected override void removeIndex() {
		SpriteSheetManager.Singelton.removeReplicaSheet(index % SpriteSheetManager.MAX_SHEET_COUNT);
	}

	public override Dictionary<string, Frame> FrameData {
		get { return SpriteSheetManager.Singelton.sheets[originalIndex].FrameData; }
	}
}
