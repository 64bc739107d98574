using UnityEngine;

/// <summary>
/// Caches its transform in Start; Text is only stored.
/// </summary>
public class TrackerInfo: MonoBehaviour
{
	public string Text;

	private Transform tr;

	void Start ()
	{
		tr = transform;
	}
	
	// Update is called once per frame
	void Update()
	{
		if (tr.localScale.x < 0.2f){
		}
	}
}
