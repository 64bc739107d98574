/*
 * Defines the XML model of an exported animation and a parser that reads it with XmlSerializer.
 * Public fields are filled from the XML. The internal back-links are not filled, so the caller
 * must call prepare with the file path after parsing. Coordinates holds one pose: position, scale,
 * rotation and skew in degrees. It can blend toward another pose into a CoordinatesStruct, which
 * uses the same matrix math on a value copy.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using System;
using UnityEngine;


namespace ToomBoomToUnity
{
	public class ToomBoomData
	{
		public SpriteData[] sprites;
		public string fileExtension;

		/// <summary>
		/// Internal, so XmlSerializer neither reads nor writes it; prepare sets it to the file's
		/// directory.
		/// </summary>
		internal string folderPath;
		internal string filePath;

		public int startFrame;
		public int endFrame;

		public int sceneWidth;
		public int sceneHeight;



		public void prepare(string filePath)
		{
			this.filePath=filePath;
			// FileInfo only splits the path, so the directory is found even if nothing checks that
			// the file exists.
			this.folderPath=new FileInfo(filePath).Directory.FullName;
			// foreach over a null sprites array throws, so the XML must contain a sprites element.
			foreach(SpriteData s in this.sprites)
			{
				s.tbd=this;

				s.findPivot();


			}
		}
	}


	public class SpriteData{

		public Vector2 pivot;

		/// <summary>
		/// Null until prepare runs, so getImagePath throws if it is called earlier.
		/// </summary>
		internal ToomBoomData tbd;
		public string name;
		public string  parent;
		public  Frame[] frames;
		public  DrawingKeyFrame[] frameKeys;
		public  Matrix4x4[] matrices;
		public  Coordinates[] coordinates;


		public bool hasImage;

		public override string ToString ()
		{
			return this.name;	
		}



		private string getImagePath(string name)
		{
			// For example, folderPath "/a", name "arm" and fileExtension "png" give "/a/arm.png".
			return Path.Combine(tbd.folderPath,name+"."+tbd.fileExtension);
		}


		internal void findPivot()
		{

		}


	}
	[Serializable]
	public class Frame{


		public Vector2 pivot;
		public string name;

		public Vector2 originalSize;

		public override string ToString ()
		{
			return this.name;	
		}

	}



	[Serializable]
	public class DrawingKeyFrame{
		public string name;


		public int frameIndex;


		public  int time;

		public override string ToString ()
		{
			return this.name;	
		}
	}
	[Serializable]
	public class Coordinates{
		public float Pos_x, Pos_y, Pos_z;
		public float Scale_x, Scale_y;


		public Vector3 position{
			set{
				Pos_x=value.x;
				Pos_y=value.y;
				Pos_z=value.z;
			}
			get{
				return new Vector3(Pos_x, Pos_y , Pos_z);
			}
		}
		public Vector2 scale{
			set{
				Scale_x=value.x;
				Scale_y=value.y;
			}
			get{
				return new Vector2(this.Scale_x ,this.Scale_y );
			}
		}
		public float Angle_z;
		public float rotation{
			set{
				Angle_z=value;
			}
			get {
				return Angle_z;
			}
		}
		public float Skew;
		public float skew{
			set{
				Skew=value;
			}
			get{
				return Skew;
			}
		}
		/// <summary>
		/// The z component repeats Scale_x.
		/// </summary>
		public Vector3 scale3{get{ return new Vector3(Scale_x,Scale_y,Scale_x);}}


		/// <summary>
		/// Each component moves linearly from this toward the target: amount 0 gives this pose and
		/// 1 gives the target. For example, rotation 10 to 30 at 0.25 gives 15. Angles do not wrap,
		/// so 350 to 10 passes through 180.
		/// </summary>
		public CoordinatesStruct lerped(Coordinates target, float amount){
			return new CoordinatesStruct{
					skew=this.skew+(target.skew-this.skew)*amount,
					rotation=this.rotation+(target.rotation-this.rotation)*amount,
					position=this.position+(target.position-this.position)*amount,
					scale=this.scale+(target.scale-this.scale)*amount,};
		}
		public CoordinatesStruct lerped(CoordinatesStruct target, float amount){
			return new CoordinatesStruct{
					skew=this.skew+(target.skew-this.skew)*amount,
					rotation=this.rotation+(target.rotation-this.rotation)*amount,
					position=this.position+(target.position-this.position)*amount,
					scale=this.scale+(target.scale-this.scale)*amount,};
		}

		/// <summary>
		/// Builds a 2D affine matrix. Column 0 is the x axis rotated by rotation and scaled by
		/// Scale_x. Column 1 is the y axis rotated and scaled by Scale_y, then turned by minus the
		/// skew angle. Translation goes into column 3, and the z row stays identity. For example,
		/// rotation 0, skew 90 and both scales 1 give column 1 equal to (1,0), so the y axis lies
		/// on the x axis.
		/// </summary>
		public Matrix4x4 matrix{get{

				Matrix4x4 m=Matrix4x4.identity;

				float ss=Mathf.Sin(skew*Mathf.Deg2Rad);
				float cs=Mathf.Cos(skew*Mathf.Deg2Rad);

				float sz=Mathf.Sin(rotation*Mathf.Deg2Rad);
				float cz=Mathf.Cos(rotation*Mathf.Deg2Rad);

				m.m03=Pos_x;
				m.m13=Pos_y;
				m.m23=Pos_z;

				m.m00=cz*Scale_x;
				m.m10=sz*Scale_x;

				float m01=-sz*Scale_y;
				float m11=cz*Scale_y;

				m.m11=cs*m11-ss*m01;
				m.m01=cs*m01+ss*m11;



				return m;
			}
		}

		/// <summary>
		/// Copies the raw fields, so the result matches c1 exactly, with no blending.
		/// </summary>
		internal void setPropertiesFrom(CoordinatesStruct c1)
		{
			Pos_x=c1.Pos_x;
			Pos_y=c1.Pos_y;
			Pos_z=c1.Pos_z;
			Scale_x=c1.Scale_x;
			Scale_y=c1.Scale_y;
			Angle_z=c1.Angle_z;
			Skew=c1.Skew;
		}
	}
	/// <summary>
	/// A value type with the same fields and math as Coordinates, so each copy can be changed
	/// without affecting the others.
	/// </summary>
	public struct CoordinatesStruct{
		public float Pos_x, Pos_y, Pos_z;
		public float Scale_x, Scale_y;
		
		public Vector3 position{
			set{
				Pos_x=value.x;
				Pos_y=value.y;
				Pos_z=value.z;
			}
			get{
				return new Vector3(Pos_x, Pos_y , Pos_z);
			}
		}
		public Vector2 scale{
			set{
				Scale_x=value.x;
				Scale_y=value.y;
			}
			get{
				return new Vector2(this.Scale_x ,this.Scale_y );
			}
		}
		public float Angle_z;
		public float rotation{
			set{
				Angle_z=value;
			}
			get {
				return Angle_z;
			}
		}
		public float Skew;
		public float skew{
			set{
				Skew=value;
			}
			get{
				return Skew;
			}
		}
		public Vector3 scale3{get{ return new Vector3(Scale_x,Scale_y,Scale_x);}}
		
		
		
		/// <summary>
		/// For equal field values this gives the same matrix as Coordinates.matrix.
		/// </summary>
		public Matrix4x4 matrix{get{
				
				Matrix4x4 m=Matrix4x4.identity;
				
				float ss=Mathf.Sin(skew*Mathf.Deg2Rad);
				float cs=Mathf.Cos(skew*Mathf.Deg2Rad);
				
				float sz=Mathf.Sin(rotation*Mathf.Deg2Rad);
				float cz=Mathf.Cos(rotation*Mathf.Deg2Rad);
				
				m.m03=Pos_x;
				m.m13=Pos_y;
				m.m23=Pos_z;
				
				m.m00=cz*Scale_x;
				m.m10=sz*Scale_x;
				
				float m01=-sz*Scale_y;
				float m11=cz*Scale_y;
				
				m.m11=cs*m11-ss*m01;
				m.m01=cs*m01+ss*m11;

				
				return m;
			}
		}
	}
	public class ToomBoomParser
	{
		public static ToomBoomData parse(string filePath)
		{
			// The StreamReader opened here is closed inside parse(TextReader).
			return parse(new StreamReader(filePath));
		}
		public static ToomBoomData parseString(string data)
		{
			return parse(new StringReader(data));
		}
		public static ToomBoomData parse(TextReader reader)
		{
			XmlSerializer xs=new XmlSerializer(typeof(ToomBoomData));
			XmlReaderSettings settings=new XmlReaderSettings();
			// With no resolver, external entities and DTDs named in the document are not fetched.
			settings.XmlResolver=null;
			XmlReader xmlReader=XmlReader.Create(reader,settings);
			ToomBoomData tbd;
			try{
				tbd=(ToomBoomData)xs.Deserialize(xmlReader);
			}finally{
				// The reader is closed here, even when the text does not parse, so callers cannot
				// reuse it.
				xmlReader.Close();
				reader.Close();
			}
			// The returned data still needs prepare before getImagePath or folderPath can be used.
			return tbd;	
				
		}
	}

}
