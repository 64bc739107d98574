/*
 * Loads a list of 4x4 matrices from a text asset at start: every four lines form one matrix, with
 * cells separated by ';'.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
public class ToonBoomTest : MonoBehaviour
{
	public TextAsset animData;
	
	public Transform tr;
	public ToonBoomNode spr;
	
	
	public List<Matrix4x4> matrices;
	
	
	void Awake(){
		this.tr=this.transform;
	}
	void Start(){
		
		
		if(!spr){
			spr=GetComponent<ToonBoomNode>();
		}
		matrices=getMatrices( animData.text);
		
	}
	
	static List<Matrix4x4> getMatrices(string text){
		List<Matrix4x4> listOfMatrices=new List<Matrix4x4>();
		Matrix4x4 mat;
		string[] s=text.Split('\n');
		int i=0;
		while(nextMatrix( s, ref i,out mat)){
			listOfMatrices.Add(mat);
		}
		return listOfMatrices;
	}
	
	static bool nextMatrix(string[] lines , ref int i, out Matrix4x4 m){
		
		
		// Stops when fewer than four lines remain, so 9 lines yield 2 matrices and the last line
		// is ignored.
		if(lines.Length<i+4){
			m=new Matrix4x4();
			return false;
		}
		
		m=new Matrix4x4() ;
		
		for (int line=0; line<4; line++) {
			string[] cols=lines[i].Split(';');
			for (int col=0; col<4; col++) {
				// Double.Parse follows the current culture's decimal separator.
				m[line,col]=(float)(Double.Parse(cols[col]));
			}
			i++;
		}
		return true;
		
	}
	
	
	void Update(){

		
		
	}
}
