/*
 * Tracks per-objective progress for one level run and, at its end, records which objectives
 * reached their target for the first time. levelStarted indexes objectives by the trigger id of
 * their type description, updateObjective adds values under a trigger, and levelCompleted compares
 * the totals with each objective's floatValue and clears the index. Calls must follow that order,
 * because the index is null outside a run.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using UObject = UnityEngine.Object;

[Serializable]
public class MGLOObjectiveList {

	public MGLOObjective[] objectives;

	public bool[] completedObjectiveIndexesInLastGame;

	private Dictionary<int, List<progress>> fastReach;

	private struct progress {
		public int localIndex;
		public float value;
	}

	public void levelStarted(MGLOProgressData progress)
	{
		fastReach = new Dictionary<int, List<progress>> ();

		var descriptions = progress.Descriptions;

		for (int i = 0; i < objectives.Length; i++) {
			var obj = objectives [i];
			List<progress> nextList;
			var triggerId = descriptions.descriptions[obj.typeID].triggerId;
			// Objectives that share a trigger id share one list.
			if (fastReach.TryGetValue (triggerId, out nextList)) {
			} else {
				nextList = new List<progress>();
				fastReach [triggerId] = nextList;
			}
			progress np;
			np.localIndex = i;
			np.value = 0; 
			nextList.Add (np);
		}
	}

	public void levelCompleted(MGLOProgressData progress, System.Object levelIdentifier)
	{
		var progressDescs = progress.Descriptions;
		completedObjectiveIndexesInLastGame = new bool[objectives.Length];
		foreach (var kvp in fastReach) {
			for (int i = 0; i < kvp.Value.Count; i++) {
				var p = kvp.Value [i];
				var objectiveIndex = p.localIndex;
				var objective = objectives[objectiveIndex];
				var oDesc = progressDescs.descriptions[objective.typeID];
				completedObjectiveIndexesInLastGame[objectiveIndex] = false;
				// Only objectives not already completed for this level are marked, so the array
				// shows first completions in this run.
				if (oDesc.compare (p.value, objective.floatValue) && !progress.isCompleted(levelIdentifier , objectiveIndex)) {
					progress.setCompleted (levelIdentifier, objectiveIndex, true);
					completedObjectiveIndexesInLastGame [objectiveIndex] = true;
				}
			}
		}

		fastReach = null;
	}

	/// <summary>
	/// Adds the value to every objective under the trigger, and unknown triggers are ignored.
	/// Because progress is a struct, the changed copy is stored back. Example: with two objectives
	/// on trigger 3, two calls with 2 leave both at 4.
	/// </summary>
	public void updateObjective(int triggerId, float value) {
		List<progress> lst;
		if (fastReach.TryGetValue (triggerId, out lst)) {
			for (int i = 0; i < lst.Count; i++) {
				var p = lst [i];
				p.value += value;
				lst [i] = p;
			}
		}
	}
}
