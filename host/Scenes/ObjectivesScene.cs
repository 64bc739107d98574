/*
 * Loads objective definitions from a text file into a description set and an objective list, then
 * lets commands run one level through them and show saved completion. Each line that is not blank
 * and does not start with # is split on | into trimmed fields. Trigger names are numbered in order
 * of first use, and each line adds one description plus one objective that points at it by typeID.
 * Progress is constructed only after all descriptions exist. The start, add and end commands call
 * the list with that progress and the current Level, and a NullReferenceException from them is
 * printed while the command still counts as handled.
 */
using System;
using System.IO;
using UnityEngine;

namespace Host
{
	/// <summary>Builds an MGLODescriptionData from a small file (one objective a line: name | trigger |
	/// valueType | comparison | required), one MGLOObjective per line in an MGLOObjectiveList, and the
	/// MGLOProgressData kept under persistentDataPath/objectives. `start` begins a level, `add` feeds a
	/// trigger, `end` compares and saves what was met.</summary>
	[Scene("objectives", "objectives [file=host/Data/objectives/level.txt]")]
	public class ObjectivesScene : Scene
	{
		public const string DataFolder = "objectives";

		public MGLODescriptionData Descriptions;
		public MGLOObjectiveList List;
		public MGLOProgressData Progress;
		public string Level = "1";

		public override void Build(string[] args)
		{
			string file = args.Length > 0 ? args[0] : Path.Combine("host", "Data", "objectives", "level.txt");
			Descriptions = new GameObject("objectives").AddComponent<MGLODescriptionData>();
			Descriptions.descriptions = new MGLODescriptionData.DescriptionList();
			Descriptions.triggers = new System.Collections.Generic.List<MGLODescriptionData.TriggerDesc>();
			List = new MGLOObjectiveList();
			List.objectives = new MGLOObjective[0];
			foreach (string line in File.ReadAllLines(file)) {
				if (line.Trim() == "" || line.TrimStart().StartsWith("#")) continue;
				// Fields are trimmed, so spaces around | do not matter. A line with fewer than
				// five fields fails when a field is indexed.
				string[] f = Array.ConvertAll(line.Split('|'), s => s.Trim());
				var d = new MGLODescriptionData.Description();
				d.name = f[0];
				// Triggers are named freely in the file; a name not seen before gets the next id.
				d.triggerId = trigger(f[1], true);
				d.valueType = (MGLODescriptionData.ValueType)Enum.Parse(typeof(MGLODescriptionData.ValueType), f[2]);
				d.comparison = (MGLODescriptionData.Comparison)Enum.Parse(typeof(MGLODescriptionData.Comparison), f[3]);
				var o = new MGLOObjective();
				// addElement returns the index that the objective keeps as typeID.
				o.typeID = Descriptions.descriptions.addElement(d);
				// Only one of intValue and floatValue is set, chosen by the description's value
				// type.
				if (d.valueType == MGLODescriptionData.ValueType.Integer) o.intValue = int.Parse(f[4]);
				else o.floatValue = float.Parse(f[4]);
				List.objectives = List.objectives.add(o);
			}
			// Built after the loop, so it sees every description.
			Progress = MGLOProgressData.construct(DataFolder, Descriptions);
			for (int i = 0; i < List.objectives.Length; i++) {
				var o = List.objectives[i];
				var d = Descriptions.descriptions[o.typeID];
				Console.WriteLine("objective " + i + ": " + d + " [" + Descriptions.triggers.Find(t => t.value == d.triggerId)
					+ ", " + d.valueType + " " + d.comparison + " " + o.floatValue + "]");
			}
			show(Level);
		}

		/// <summary>The id of a trigger given by name or number; new names get the next id when adding.</summary>
		private int trigger(string word, bool adding)
		{
			// A known name maps to its id. When not adding, the word must be a number: "add 0 3"
			// with no trigger named "0" uses id 0.
			var t = Descriptions.triggers.Find(x => x.name == word);
			if (t != null) return t.value;
			if (!adding) return int.Parse(word);
			// Ids equal list positions, so the first new name gets 0, the second 1, and so on.
			Descriptions.triggers.Add(new MGLODescriptionData.TriggerDesc(Descriptions.triggers.Count, word));
			return Descriptions.triggers.Count - 1;
		}

		private void show(string level)
		{
			string s = "level " + level + " saved completion:";
			// Reports saved progress for that level, not the objectives met in this run.
			for (int i = 0; i < List.objectives.Length; i++)
				s += " " + i + "=" + (Progress.isCompleted(level, i) ? "done" : "open");
			Console.WriteLine(s);
		}

		public override string Commands { get { return "start [level], add <trigger> <value>, end, show [level]"; } }

		public override bool Command(string[] w)
		{
			try {
				switch (w[0]) {
				case "start":
					// Level persists between commands, so start without an argument reuses the
					// last level.
					if (w.Length > 1) Level = w[1];
					List.levelStarted(Progress);
					Console.WriteLine("level " + Level + " started");
					return true;
				case "add":
					// Here an unknown name is not added; it is parsed as a number.
					int id = trigger(w[1], false);
					List.updateObjective(id, float.Parse(w[2]));
					string counted = "";
					// Collects the objectives that share the trigger id, for the printed line.
					for (int i = 0; i < List.objectives.Length; i++)
						if (Descriptions.descriptions[List.objectives[i].typeID].triggerId == id) counted += " " + i;
					Console.WriteLine("trigger " + w[1] + (counted == "" ? ": no objective counts it" : " += " + w[2] + " for objective" + counted));
					return true;
				case "end":
					List.levelCompleted(Progress, Level);
					for (int i = 0; i < List.objectives.Length; i++)
						Console.WriteLine("objective " + i + " " + (List.completedObjectiveIndexesInLastGame[i] ? "met now" : "not newly met"));
					show(Level);
					return true;
				case "show":
					show(w.Length > 1 ? w[1] : Level);
					return true;
				}
			} catch (NullReferenceException e) {
				// As the Unity player would, the scene logs a script's exception and goes on.
				Console.WriteLine("Exception: " + e.GetType().Name + " in " + e.TargetSite.Name + " (no level in progress)");
				return true;
			}
			// Unknown commands fall through to here.
			return false;
		}
	}
}
