/*
 * Persists per-level objective completion through the DataList base class, keeping a single
 * ProgressData object under a fixed id. isCompleted and setCompleted look up a level by any key
 * object plus an objective index, and setCompleted grows the level's array when needed. Reads and
 * writes use BinaryFormatter, with the dictionary flattened into parallel key and value arrays by
 * ProgressDataWrapper.
 */
using System;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using UObject = UnityEngine.Object;

public class MGLOProgressData : DataList<object>
{
	const String DEFAULT_OBJECT_ID = "IO";

	MGLODescriptionData descriptions;

	public static MGLOProgressData construct(string dataPath, MGLODescriptionData descriptions)
	{
		var pd = ScriptableObject.CreateInstance<MGLOProgressData>();
		pd.setPath(dataPath, true);
		pd.descriptions = descriptions;
		return pd;
	}

	public MGLODescriptionData Descriptions { get { return descriptions; } }

	public bool isCompleted(System.Object levelIdentifier, int objectiveIndex)
	{
		var pd = (ProgressData)getObject(DEFAULT_OBJECT_ID, null);
		if (pd == null)
			return false;
		LevelProgress lp;
		if (!pd.progresses.TryGetValue(levelIdentifier, out lp))
			return false;
		int len = CommonCollections.getLength<ObjectiveProgress>(lp.progresses);
		// An index past the stored array means the objective was never set, so it counts as not
		// completed.
		if (objectiveIndex >= len)
			return false;
		// Only a stored value of exactly 1 counts as completed.
		return 1 == lp.progresses[objectiveIndex].progress;
	}

	public void setCompleted(System.Object levelIdentifier, int objectiveIndex, bool completed = true)
	{
		var pd = (ProgressData)getObject(DEFAULT_OBJECT_ID, null);
		// When nothing is stored yet, a new object is created here and saved at the end of this
		// call.
		if (pd == null)
			pd = new ProgressData();
		LevelProgress lp;
		if (!pd.progresses.TryGetValue(levelIdentifier, out lp))
		{
			lp = new LevelProgress();
			pd.progresses[levelIdentifier] = lp;
		}
		int len = CommonCollections.getLength<ObjectiveProgress>(lp.progresses);
		if (objectiveIndex >= len)
		{
			// Grows the array to fit the index and fills new slots with progress 0. For example,
			// length 2 and index 4 give length 5, with slots 2 to 4 set to 0.
			lp.progresses = CommonCollections.resizeArray(lp.progresses, objectiveIndex + 1, index => new ObjectiveProgress { progress = 0 });
		}
		// ObjectiveProgress is a struct, so the element is copied, changed and then written back
		// into the array.
		var o = lp.progresses[objectiveIndex];
		o.progress = completed ? 1 : 0;
		lp.progresses[objectiveIndex] = o;

		// The whole progress object is saved on every call.
		saveObject(DEFAULT_OBJECT_ID, pd);
	}

	protected override object read(Stream s)
	{
		var formatter = new BinaryFormatter();
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		var wrapper = (ProgressDataWrapper)formatter.Deserialize(s);
		if (wrapper == null)
			return null;
		return wrapper.toProgressData();
	}

	protected override void write(Stream s, object t)
	{
		var formatter = new BinaryFormatter();
		var data = (ProgressData)t;
		Environment.SetEnvironmentVariable("MONO_REFLECTION_SERIALIZER", "yes");
		formatter.Serialize(s, new ProgressDataWrapper(data));
	}

	[Serializable]
	private class ProgressData
	{
		public Dictionary<System.Object, LevelProgress> progresses;

		public ProgressData()
		{
			this.progresses = new Dictionary<object, LevelProgress>();
		}
	}

	[Serializable]
	private class LevelProgress
	{
		public ObjectiveProgress[] progresses;
	}

	[Serializable]
	private struct ObjectiveProgress {
		public int progress;
	}

	[Serializable]
	private class ProgressDataWrapper {
		public System.Object[] keys;
		public LevelProgress[] values;
		/// <summary>
		/// Flattens the dictionary into parallel arrays in enumeration order, so keys[i] belongs
		/// with values[i].
		/// </summary>
		public ProgressDataWrapper(ProgressData pd)
		{
			int c = pd.progresses.Count;
			keys = new object[c];
			values = new LevelProgress[c];
			int idx = 0;
			foreach (var kvp in pd.progresses)
			{
				keys[idx] = kvp.Key;
				values[idx] = kvp.Value;
				idx++;
			}
		}

		internal ProgressData toProgressData() {
			var r = new ProgressData();
			r.progresses = new Dictionary<object, LevelProgress>();
			for (int i = 0; i < keys.Length; i++) {
				// Indexer assignment means a repeated key keeps the later value instead of
				// throwing.
				r.progresses [keys [i]] = values[i];
			}
			return r;
		}
	}
}
