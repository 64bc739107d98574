/*
 * Data for one tile project read from XML: its name, center data and per-side image counts, plus
 * extension helpers that classify Side values. load deserializes a whole string with DTD
 * processing prohibited and no XML resolver.
 */
using System.Xml.Serialization;


namespace tilemapv2generator {
	public class ProjectData {
		
		public const string ImageFolder = "images";
		public const string nameSeperator = "_";
		
		public enum Side {
			north, south, west, east
		}
		
		public enum SideImages {
			start, middle, end
		}
		
		public const string mainFileName = "data.txt";
		public const string centerImage = "center";
		public const string imageExtension = "png";
		
		
		//Root directory of the project
		public string name;
		
		public MiddleData center;
		public SideData[] sides;
		
		public static ProjectData load (string str) {
			XmlRootAttribute xRoot =new XmlRootAttribute();
			xRoot.ElementName="ProjectData";
			xRoot.IsNullable=true;
			XmlSerializer serializer  = new XmlSerializer(typeof(ProjectData), xRoot);
			System.IO.StringReader reader = new System.IO.StringReader(str);
			System.Xml.XmlReaderSettings settings = new System.Xml.XmlReaderSettings();
			settings.ProhibitDtd = true;
			settings.XmlResolver = null;
			// The root element must be named ProjectData.
			ProjectData o = (ProjectData)serializer.Deserialize(System.Xml.XmlReader.Create(reader, settings));
			reader.Close();
			return o;
		}
	}
	
	public static class EnumMethods {
		
		public static bool IsHorizontal (this ProjectData.Side s) {
			// Relies on enum order: north and south come before west, so only they count as
			// horizontal.
			return s < ProjectData.Side.west;
		}
		
		public static bool IsVertical (this ProjectData.Side s) {
			return !s.IsHorizontal();
		}
		
		public static bool isPositive (this ProjectData.Side s) {
			// North and east are positive; south and west are negative.
			return s == ProjectData.Side.north || s == ProjectData.Side.east;
		}
		
		public static bool isNegative (this ProjectData.Side s) {
			return !s.isPositive();
		}
	}
	
	
	public class MiddleData {
		public int imageCount;
		public float yMoveRate;
	}
	
	public class SideData {
		
		public int[] imageCounts;
		
		public SideData () {
			// One slot per SideImages value, indexed by its number, so middle is slot 1.
			imageCounts = new int[3];
		}
		
		public int getImageCount (ProjectData.SideImages images) {
			return imageCounts[(int)images];
		}
		
		public void setImageCount (ProjectData.SideImages images, int value) {
			imageCounts[(int)images] = value;
		}
	}
}
