/*
 * Reads a Zwoptex-style plist XML file into a list of SpriteAttribute records. Plist dictionaries
 * hold key nodes each followed by a value node, so every loop remembers the last key text and acts
 * on the value that comes next. getSprites hands the frames dictionary to getFrames and the
 * texture dictionary to getSpriteSheet. getFrames creates one record per frame key and fills its
 * numeric fields from the dictionary that follows.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using UnityEngine;

public class ZwoptexParser {

	public static List<SpriteAttribute> getSprites(string plistName){
		List<SpriteAttribute> sprites = new List<SpriteAttribute> (0);
		XmlDocument xmlDocument = new XmlDocument ();
		// With a null resolver, Load does not fetch the DOCTYPE's external DTD or any other
		// external resource.
		xmlDocument.XmlResolver = null;
		xmlDocument.Load (plistName);
		SpriteSheetAttribute sheetData = new SpriteSheetAttribute ();
		// A file with no plist root or no dict under it leaves outNode null and throws
		// NullReferenceException.
		XmlNode outNode = xmlDocument.SelectSingleNode ("plist");
		outNode = outNode.SelectSingleNode ("dict");
		string innerName = string.Empty;
		// Only dict values are acted on. A key whose value is some other node type is remembered
		// and then overwritten by the next key.
		foreach (XmlNode node in outNode.ChildNodes) {
			if (node.Name == "key") {
				innerName = node.InnerText;
			} else if (node.Name == "dict") {
				switch (innerName) {
					case "frames":
						getFrames (node.ChildNodes, sprites);
						break;
					case "texture":
                    	getSpriteSheet(node.ChildNodes, sheetData);
						break;
		    	}
			}
		}

		return sprites;
	}

    private static void getFrames(XmlNodeList frameNodes, List<SpriteAttribute> allSprites){
		// Each frame key starts a new record, and the dict that follows fills that record and adds
		// it to the list.
		SpriteAttribute att = null;	
		foreach (XmlNode node in frameNodes) {
			switch(node.Name){
                case "key":
					att = new SpriteAttribute();
					att.name = node.InnerText;
					break;
				case "dict":
					string innerKeyValue = string.Empty;
					// Keys not listed below reset innerKeyValue, so their values are skipped.
					// Known keys keep their text until the next key replaces it.
					foreach (XmlNode fieldNode in node.ChildNodes) {
						switch(fieldNode.Name){
		                    case "key":
								innerKeyValue = fieldNode.InnerText;
								break;
							default:
								// Numbers use a decimal point whatever the current culture.
								switch(innerKeyValue){
				                    case "x":
       									// A value that is not numeric throws FormatException and
       									// stops the whole parse.
       									att.xPos = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
				                        break;					
   			         				case "y":
       									att.yPos = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
				                        break;
				                    case "width":
                                        att.width = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
					                	break;
				                    case "height":
                                        att.height = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
					                	break;
				                    case "offsetX":
                                        att.offsetX = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
					                	break;
			                    	case "offsetY":
                                        att.offsetY = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
					                	break;
					                case "originalWidth":
                                        att.originalWidth = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
					                	break;
					                case "originalHeight":
                                        att.originalHeight = float.Parse(fieldNode.InnerText, CultureInfo.InvariantCulture);
					                	break;
									default:
										innerKeyValue = string.Empty;
										break;
								}
                	    		break;
						}
					}
                    allSprites.Add(att);
                    break;
			}
		}
    }

    private static void getSpriteSheet(XmlNodeList textureNodes, SpriteSheetAttribute att){
		string innerKeyValue = string.Empty;
        foreach(XmlNode node in textureNodes){
            switch(node.Name){
                case "key":
					innerKeyValue = node.InnerText;
					break;
                default:
                    switch(innerKeyValue){
						case "width":
							// The texture width and height must be integer text, or int.Parse
							// throws FormatException.
							att.width = int.Parse(node.InnerText);
							break;
						case "height":
							att.height = int.Parse(node.InnerText);
							break;
						default:
							innerKeyValue = string.Empty;
							break;
                    }
                    break;
            }
        }
    }
}
