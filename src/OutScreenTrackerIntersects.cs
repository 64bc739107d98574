using UnityEngine;

public partial class OutScreenTracker
{
	/// <summary>
	/// True when the segment from-to leaves rect through an edge that mode allows, with the crossing
	/// point in crossPoint. AllEdges takes any edge; RightOnly and TopOnly take only that edge.
	/// </summary>
	private bool intersects(Vector2 from, Vector2 to, Rect rect, out Vector2 crossPoint){
		if (mode == Mode.AllEdges){
			return Mathf2.LineIntersectsRect(from, to, rect, out crossPoint);
		}
		Vector2 edgeStart, edgeEnd;
		if (mode == Mode.RightOnly){
			edgeStart = new Vector2(rect.x + rect.width, rect.y);
			edgeEnd = new Vector2(rect.x + rect.width, rect.y + rect.height);
		} else {
			edgeStart = new Vector2(rect.x, rect.y + rect.height);
			edgeEnd = new Vector2(rect.x + rect.width, rect.y + rect.height);
		}
		float r, s;
		bool result = Mathf2.LineIntersectsLine(from, to, edgeStart, edgeEnd, out r, out s);
		crossPoint = from + (to - from) * r;
		return result;
	}
}
