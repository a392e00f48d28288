/*
 * Static helpers that map named frame labels to frame ranges and playback durations. The lookups
 * return fixed values: frameLabels is empty, start and end are both 1, hasLabel is false and
 * getLabel is empty. As a result buildTable yields an empty map and getTimelineFrame returns -1.
 * Durations are whole seconds, from integer division of a frame count by fps.
 */
using System;
using System.Collections.Generic;
using library.util;
using library.render;
using library.data;
using library.sys;
using UnityEngine;


namespace library.render
{
	public class AnimUtils
	{
		/// <summary>
		/// Set on the first call to init, which playAtFixedRate makes.
		/// </summary>
		private static bool initalised = false;
		static string operatingLabel;
		
		public AnimUtils(){}
		
		private static void init()
		{
			if(!initalised)
			{
				
				initalised = true;
			}
		}
		
		private static void tick()
		{
		}
		
		public static void playLabelToEnd(string label)
		{
			buildTable();
		}
		
		public static Dictionary<string, int> frameLabels()
		{
			string path = Assets.getInstance().getPath(string.Empty);
			
			Dictionary<string, int> spriteScenes = new Dictionary<string, int>();
			
			
			return spriteScenes;
		}
		
		/// <summary>
		/// Keys each label as label_start and label_end with its first and last frame, for example
		/// "walk_start". Because frameLabels is empty, the table is empty too.
		/// </summary>
		public static Dictionary<string, int> buildTable()
		{
			Dictionary<string, int> backMap = frameLabels();	
			
			Dictionary<string, int> table = new Dictionary<string, int>();
			
			foreach(KeyValuePair<string, int> pair in backMap)
			{
				int min = getLabelStart(pair.Key);
				
				int max = getLabelEnd(pair.Key);
				
				table[pair.Key+"_start"] = min;
				table[pair.Key+"_end"] = max;
				
			}
			
			return table;
			
		}
		
		
		public static int getLabelStart(string label)
		{
			return 1;	
		}
		
		public static int getLabelEnd(string label)
		{
			return 1;	
		}		
		
		public static int getLabelLength(string label)
		{
			return getLabelEnd(label) - getLabelStart(label);	
		}		
		
		public static bool hasLabel(string label)
		{
			return false;	
		}
		
		public static string getLabel(int frame)
		{
			string result = string.Empty;
			
			return result;
		}
		
		public static bool frameInLable(string label, int frame)
		{
			return getLabel(frame) == label;		
		}
		
		/// <summary>
		/// Returns start plus offset only when that frame still carries the label, otherwise -1.
		/// With hasLabel returning false, the result is always -1.
		/// </summary>
		public static int getTimelineFrame(string label, int frameOffset)
		{
			if(!hasLabel(label))
			{
				return -1;
			}
			
			int start = getLabelStart(label);
			if(frameInLable(label, start + frameOffset) == false)
			{
				return -1;
			}
			return start + frameOffset;
		}
		
		/// <summary>
		/// The defaults give min 1 and max 0, so totalFrames is -1, and -1/60 truncates to 0. A
		/// numeric label that is not a known label sets only the start: "30" gives -30 frames and a
		/// result of 0. Integer division truncates, so 120 frames at 60 fps give 2 and 90 frames
		/// give 1. A zero fps throws whenever totalFrames is non-zero.
		/// </summary>
		public static int playAtFixedRate(string label = null, int fps = 60, string onCompleteFctn = null, Array onCompleteFctnParams = null)
		{
			int min = 1;
			int max = 0;
			
			
			if(label != null)
			{
				if(hasLabel(label))
				{
					min = getLabelStart(label);
					
					max = getLabelEnd(label);
				}
				else
				{
					int labelFrame;
					if(int.TryParse(label, out labelFrame))
					{
						min = labelFrame;
						
					}
				}
			}
			
			int totalFrames = max - min;
			
			// This early return comes before init, so init runs only when there is a frame range
			// to play.
			if(totalFrames == 0)
				return 0;
			
			int duration = totalFrames / fps;
			
			init();
			
			return duration;
		}
		
		/// <summary>
		/// Same arithmetic without the zero check, so fps 0 throws DivideByZeroException even for
		/// an empty range. With the current lookups, any label gives 0 frames and a null label
		/// gives -1 frames; both come to 0 seconds.
		/// </summary>
		public int getLabelTime(string label, int fps = 60)
		{
		
			int min = 1;
			int max = 0;
			
			if(label != null)
			{
				min = getLabelStart(label);
				
				max = getLabelEnd(label);
				
			}
			
			int totalFrames = max - min;
			
			int duration = totalFrames / fps;
			
			return duration;
		}
	}
}
