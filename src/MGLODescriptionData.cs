/*
 * Defines objectives. Each Description names an objective, says whether its value is an integer, a
 * float or absent, gives the trigger it refers to, and says how an achieved value is compared with
 * the required one. TriggerDesc pairs a trigger value with a name for display.
 */
using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using UnityEngine;
using UObject = UnityEngine.Object;

public class MGLODescriptionData : MonoBehaviour {

    [Serializable]
    public class DescriptionList : Collections.ConstantIndexedList<Description>
    {}

	public DescriptionList descriptions;
	public List<TriggerDesc> triggers;

	[Serializable]
	public class TriggerDesc
	{
		public int value;
		public String name;
		public TriggerDesc(int value, String name)
		{
			this.value = value;
			this.name = name;
		}
		public override string ToString ()
		{
			// A name of "Jump" with value 3 gives "Jump (3)".
			return name + " (" + value + ")";
		}
	}

	public enum ValueType {
		Integer,Float,NoValue
	}

	public enum Comparison {
		EqualTo, NotEqualTo, GreaterThan, LessThan, GreaterThanOrEqualTo, LessThanOrEqualTo, DoesNotMatter
	}



	[Serializable]
	public class Description {
		public ValueType valueType;
		public Comparison comparison;
		public int triggerId;
		public String name;

		public Description() {
		}

		/// <summary>
		/// Tests achieved against required using the chosen comparison. For example,
		/// GreaterThanOrEqualTo with achieved 5 and required 5 returns true. DoesNotMatter always
		/// passes, and any value outside the enum fails.
		/// </summary>
		public bool compare(int achieved, int required) {
			switch (comparison) {
            case Comparison.EqualTo:
				return achieved == required;
            case Comparison.NotEqualTo:
				return achieved != required;
            case Comparison.GreaterThan:
				return achieved > required;
            case Comparison.LessThan:
				return achieved < required;
            case Comparison.GreaterThanOrEqualTo:
				return achieved >= required;
            case Comparison.LessThanOrEqualTo:
				return achieved <= required;
            case Comparison.DoesNotMatter:
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Works the same way as the integer overload, but on floats.
		/// </summary>
		public bool compare(float achieved, float required) {
			switch (comparison) {
            case Comparison.EqualTo:
				// This is exact float equality, so values that differ only by rounding count as
				// unequal.
				return achieved == required;
            case Comparison.NotEqualTo:
				return achieved != required;
            case Comparison.GreaterThan:
				return achieved > required;
            case Comparison.LessThan:
				return achieved < required;
            case Comparison.GreaterThanOrEqualTo:
				return achieved >= required;
            case Comparison.LessThanOrEqualTo:
				return achieved <= required;
            case Comparison.DoesNotMatter:
				return true;
			default:
				return false;
			}
		}

		public override string ToString ()
		{
			return name;
		}
	}
}
