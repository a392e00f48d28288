using System.Collections.Generic;
using library.sys;

using UnityEngine;

using library.render;

namespace library.render
{
	public class SpriteFont
	{
		//default scale for normal.
		private const float standardscale = 1;
		
		
		private SpriteCollection spriteCollection;
		
		private Sprite[] levelnumbers;
		
		private Sprite[] scorenumbers;
		
		public List<GameObject> spriteContainer;

		
		public enum TextType {
			score,
			level
		}
		
		public SpriteFont (SpriteCollection spriteColl)
		{
			spriteCollection = spriteColl;
			spriteContainer = new List<GameObject>();
			
			//load the font from the sprite collection.
			
			//initilize the sprites.
			levelnumbers = new Sprite[10];
			scorenumbers = new Sprite[10];
			for(int i=0; i<10; i++){
				// Each of the ten digits is looked up by name; missing ones get the default
				// sprite.
				levelnumbers[i] = spriteCollection.GetSprite("level_"+i+"::1");
				scorenumbers[i] = spriteCollection.GetSprite("score_"+i+"::1");
			}
		}
		
		public void buildScoreText(Transform parent, int score)
		{
			buildTextFromInt(score, parent, new Vector3(-0.06f, 0f, -0.1f), TextType.score, 0.8f, true, true);
		}
		
		public void buildBallsRemaining(Transform parent, int score, Vector3 offset)
		{
			//create x for score.
			GameObject scorex = new GameObject("XText");
			SpriteRenderer x = scorex.AddComponent<SpriteRenderer>();
			x.sprite = spriteCollection.GetSprite("score_x::1");
			scorex.transform.parent = parent;
			scorex.transform.localScale = new Vector3(1f,1f,1f);
			scorex.transform.localPosition = offset;
			spriteContainer.Add(scorex);
			
			// The number starts to the right of the x sprite, by 5/6 of its width.
			buildTextFromInt(score, parent, offset+new Vector3(x.sprite.bounds.size.x/2f + x.sprite.bounds.size.x/3f,0.01f,0f), TextType.score, standardscale, true);
		}
		
		public void buildTextFromInt(int value, Transform parent, Vector3 pos, TextType textType, float localscale = standardscale, bool keep = false, bool centerText = false)
		{			
			//message it out as a string.
			string val = value.ToString();
			bool addComma = false;	//should add comma.
			// A comma goes before each group of three digits counted from the right, never in front.
			if(value > 999){
				//add a comma in the text.
				addComma = true;
			}
			Vector3 curPos = pos;
			if(centerText){
				if(textType == TextType.score)
					curPos.y += (scorenumbers[0].bounds.size.y/2)*localscale;
				else
					curPos.y += (levelnumbers[0].bounds.size.y/2)*localscale;
			}
			//start rendering it out.
			float offx = 0;
			float xtotal = 0; //holds total offset needed for 'centerText'
			for(int i=0; i<val.Length; i++ ){
				//build a new game object that will hold the text.
				GameObject letter = new GameObject("value_"+val[i]);

				letter.transform.parent = parent;
				//parent letter
				SpriteRenderer renderer = letter.AddComponent<SpriteRenderer>();
				//add the sprite
				if(textType == TextType.level){
					// Each char must be a digit; a negative value's minus sign makes int.Parse
					// throw.
					renderer.sprite = levelnumbers[int.Parse( val[i].ToString() )];
				}else{
					renderer.sprite = scorenumbers[int.Parse( val[i].ToString() )];
				}
				//scale it.
				letter.transform.localScale = new Vector3(localscale, localscale, localscale);
				//offset its location.
				letter.transform.localPosition = curPos;
				
				//adjust the width of the render size.
				offx = renderer.sprite.bounds.size.x/2 + renderer.sprite.bounds.size.x/4;
				
				xtotal += offx*localscale;
				curPos += new Vector3(offx*localscale, 0,0);
				
				if(keep == true){
					spriteContainer.Add(letter);
				}
				
				if((val.Length-i)%3 == 0 && i > 0 && addComma){
					//add a comma in the score.
					GameObject comma = new GameObject("value_,");
					comma.transform.parent = parent;
					SpriteRenderer commaRenderer = comma.AddComponent<SpriteRenderer>();
					commaRenderer.sprite = spriteCollection.GetSprite( "score_comma::1" );
					comma.transform.localPosition = new Vector3(letter.transform.localPosition.x-0.01f,-0.06f,0);
					spriteContainer.Add(comma);
				}
				
			}
			
			if(centerText)
				foreach(GameObject go in spriteContainer)
				{
					// The shift is half the summed scaled advance, as the digits were spaced.
					go.transform.position = new Vector3(go.transform.position.x - xtotal/2, go.transform.position.y, go.transform.position.z);
				}
		}
	}
}
