using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace library.render
{
	// Class that handles Flash extracted sequences.
	// These should be pre-made prefabs that can be dynamically populated at runtime to use.
	[Serializable]
	public class AnimationSequence : MonoBehaviour
	{
		// data to pre-populate the attached SWF data for the game.
		[SerializeField]
		public TextAsset animData;

		// a collection of sprites that should be shared between animations.
		[SerializeField]
		public SpriteCollection sprites;

		// drop down to set the playmode of the sequence.
		[SerializeField]
		private PlayMode mode;

		public delegate void AnimationCompleteCallback(string name);
		
		private void Start ()
		{
			parts = new Dictionary<string, GameObject>();
			parseAnimData();
		}

		// set the direction of the animation sequence.
		[SerializeField]
		private Direction direction = Direction.FORWARDS;
		
		// set the frame to display within the animation.
		[Range(1,200)]
		public int frame = 1;

		// max number of frames, populated by the animData.
		private int maxFrames;

		// set the frame rate of the animation.
		[Range(0.1f,240)]
		public float fps = 60;

		// set the number of repeats or -1 for infinite.
		[Range(-1,100)]
		public int repeats = -1;

		// cached version of the animData reference.
		private TextAsset oldAnimData;

		// collected frame informaton from the extracted data.
		private List<List<FrameEntry>> frameInfo;

		// collected keyframe list.
		private List<int> keyFrames;

		// needed to accumulate sub frame deltas
		private float frameAccumulator = 0;


		
		public void Update ()
		{
			showFrame();
			// Drawing happens before advancing, so the frame shown this tick is the one set by the
			// previous tick.
			updateFrameCounter();
			
			// The callback fires once per completion; resetAnimation clears the flag so it can
			// fire again. In PING_PONG frame reaches maxFrames on every forward leg, so the
			// callback fires at the first turn, not when repeats run out.
			if(frame == maxFrames && !animationComplete)
			{
				animationComplete = true;
				if(callback != null){
					callback(gameObject.name);
				}
			}
		}
		
		private Dictionary<String,GameObject> parts;

		// A sub class to hold frame offsets, rotations, transforms and positions.
		private class FrameEntry
		{
			public string name;
			public int frame;
			public int z;
			public float a;
			public float b;
			public float c;
			public float d;
			public float tx;
			public float ty;
			public float sx;
			public float sy;
			public float rotation;
			public float alpha;
		};

		public void resetAnimation()
		{
			animationComplete = false;
			// Frame 0 is out of the 1..maxFrames range; showFrame clamps it to the first frame and
			// the next step moves it to 1.
			frame = 0;
		}
		
		private bool animationComplete = false;


		// Provides a simple bool to determine if the animation as fully performed all of it's repeats.
		public bool isAnimationFinished()
		{
			return animationComplete;
		}

		private AnimationCompleteCallback callback;
		
		public void AddCallback(AnimationCompleteCallback callback)
		{
			this.callback = callback;
		}
		
		// Performs the changes for each deltatime to ensure that the timings are as
		// per the animation setup.
		private void updateFrameCounter()
		{
			if(mode != PlayMode.STOPPED)
				frameAccumulator += Time.deltaTime * fps;
			else
				frameAccumulator = 0;
			
			// Each whole unit of accumulated time advances one frame, so a slow tick can step
			// several frames at once. At fps 60 and a 0.05 s tick, 3 frames are stepped and 0 is
			// left over.
			while(frameAccumulator >= 1f)
			{
		
				switch(mode)
				{
					case PlayMode.LOOP:
							// Direction is +1 or -1, so this steps one frame either way.
							frame += (int)direction;
							if(frame > maxFrames){
								frame = 1;
								repeats--;
							}else if(frame < 1){
								frame = maxFrames;
								repeats--;
							}
							// Repeats of -1 means infinite; counting down from -1 would reach -2,
							// so it is held at -1 to stay infinite.
							if(repeats < -1){
								repeats = -1;
							}
							if(repeats != -1){
								// Stopping happens when the count reaches zero, so a repeats of 2
								// plays the loop twice.
								if(repeats == 0){
									mode = PlayMode.STOPPED;
								}
							}
						break;
					case PlayMode.SINGLE_SHOT:
							frame += (int)direction;
							if(frame > maxFrames){
								frame = maxFrames;
								mode = PlayMode.STOPPED;
							}else if(frame < 1){
								frame = 1;
								mode = PlayMode.STOPPED;
							}
						break;
					case PlayMode.PING_PONG:
							frame += (int)direction;
							if(frame > maxFrames){
								frame = maxFrames;
								direction = Direction.BACKWARDS;
							}else if(frame < 1){
								frame = 1;
								direction = Direction.FORWARDS;
								// Only the return to frame 1 counts as a repeat, so one repeat is
								// a full forward and back pass.
								repeats--;
								if(repeats < -1){
									repeats = -1;
								}
							}
							if(repeats != -1){
								if(repeats == 0){
									mode = PlayMode.STOPPED;
								}
							}
						break;
					case PlayMode.STOPPED:
						// Once stopped, the accumulator is zeroed here and then decremented below,
						// leaving it at -1 so the loop exits.
						frameAccumulator = 0;
						break;
				}
		
				frameAccumulator -= 1;
			}
		}
		
		public void play(PlayMode mode)
		{
			this.mode = mode;
		}
		
		public PlayMode currentMode()
		{
			return mode;
		}
		
		[SerializeField]
		public enum PlayMode {
			STOPPED = 0,
			SINGLE_SHOT = 1,
			LOOP = 2,
			PING_PONG = 3
		}
		
		[SerializeField]
		public enum Direction {
			FORWARDS = 1,
			BACKWARDS = -1
		}
		
		
		private void parseAnimData()
		{
			// Parsing is skipped when the same asset was already parsed, so parts of a reused
			// instance are not rebuilt.
			if( oldAnimData == animData ){
				return;
			}
			//load the instance id map.
			Dictionary<int,string> instanceIdMap = new Dictionary<int, string>();
			string animDataText = animData.text;
			char[] delimiter = {'\n'};
			string[] animLines = animDataText.Split(delimiter);
			
			//split the first line.
			//determine if it's instanceids, we're expecting it to be.
			string[] comma = {","};
			string[] firstLine = animLines[0].TrimEnd('\r').Split(comma, StringSplitOptions.None);
			int dataStart = 0;
			// An optional leading block maps instance ids to part names; it ends at the first line
			// that does not split into exactly two fields, and that line is taken as the header.
			if(firstLine[0].Equals("instance") && firstLine[1].Equals("instanceId")){
				//start at row 1, these are the names.
				for(int i=1; i < animLines.Length; i++){
					string[] splitline = animLines[i].Split(comma, StringSplitOptions.None);
					if(splitline.Length == 2){
						string name = splitline[0].Trim ('"');
						int instanceId = int.Parse(splitline[1].TrimEnd('\r'));
						instanceIdMap.Add(instanceId, name);
						continue;
					}else{
						dataStart = i;
						break;
					}
				}				
			}
			
			//second or maybe the first line is the header.
			string[] header = firstLine;
			
			keyFrames = new List<int>();
			//start reading frame data.
			List<FrameEntry> rawMatrixData = new List<FrameEntry>();
			// Data starts after the header line; with no id block the header is line 0 and data
			// starts at line 1.
			for(int i=dataStart+1; i < animLines.Length; i++){
				string[] splitLine = animLines[i].Split(comma, StringSplitOptions.None);
				//end of loop, we do not have a full last line.
				if(splitLine.Length <= 1){	
					break;
				}
				//add all of the new animation frame data/transformations.
				FrameEntry matrixData = new FrameEntry();
				matrixData.frame = int.Parse(splitLine[0]);
				// Without an id block the column holds the part name itself; with one, every instance
				// id used in frame data must appear in it, or this lookup throws.
				matrixData.name = instanceIdMap.Count == 0 ? splitLine[1] : instanceIdMap[int.Parse(splitLine[1])];
				matrixData.a 	= float.Parse(splitLine[2], CultureInfo.InvariantCulture);
				matrixData.b 	= float.Parse(splitLine[3], CultureInfo.InvariantCulture);
				matrixData.c 	= float.Parse(splitLine[4], CultureInfo.InvariantCulture);
				matrixData.d 	= float.Parse(splitLine[5], CultureInfo.InvariantCulture);
				matrixData.tx 	= float.Parse(splitLine[6], CultureInfo.InvariantCulture);
				matrixData.ty 	= float.Parse(splitLine[7], CultureInfo.InvariantCulture);
				// Columns 8 to 10 are not read; column 11 is the depth and 12 the alpha.
				matrixData.z 	= int.Parse(splitLine[11]);
				matrixData.alpha = float.Parse(splitLine[12], CultureInfo.InvariantCulture);
				
				rawMatrixData.Add (matrixData);
			}
			
			//handle optimization for frame data, prepopulate the frame parts for each frameId.
			int previous = -1;
			maxFrames = 1;
			frameInfo = new List<List<FrameEntry>>();
			List<FrameEntry> frameList = new List<FrameEntry>();
			for(int i=0; i < rawMatrixData.Count; i++){
				FrameEntry entry = rawMatrixData[i];
				// Rows must be grouped by frame number; a frame number that reappears later starts
				// another group rather than joining the first.
				if(entry.frame != previous){
					//new frame, remove the reference.
					frameList = new List<FrameEntry>();
					//store the list.
					frameInfo.Add(frameList);
					previous = entry.frame;
					if(previous > maxFrames){
						maxFrames = previous;
					}
				}
				//store the references within.
				frameList.Add (entry);
			}
			// Frames with no rows reuse the last group found before them, so a part list holds
			// until the next keyframe. If frame 1 has no rows it starts from group index 0.
			int kf = 0;
			
			//build the collection of keyframes, 1 index per frame.
			for(int i=0; i<maxFrames; i++){
				for(int j=0; j<frameInfo.Count; j++){
					List<FrameEntry> fl = frameInfo[j];
					FrameEntry fe = fl[0];
					if( fe.frame == i+1 )
					{
						//frame matches, add the index.
						kf = j;
						break;
					}
				}
				keyFrames.Add(kf);
			}
			oldAnimData = this.animData;
		}
		
		int lastFrameRef = -1;
		
		private void showFrame()
		{
			if(frameInfo == null)
				return;
			if(sprites == null)
				return;
			
			//find the frame data, subtract 1 from the source.
			int frameIndex = frame - 1;
			
			//handle the range requirements.
			if( frameIndex < 0 ){
				frameIndex = 0;
			}else if( frameIndex > keyFrames.Count-1 ){
				frameIndex = keyFrames.Count-1;
			}
			
			// The clamped frame is mapped to its group, so frames sharing a group are drawn once.
			frameIndex = keyFrames[frameIndex];
			
			//early out, it's the same frame.
			if( lastFrameRef == frameIndex ){
				return;
			}
			
			
			//horrible hack, but we're recreating the object each frame, kill existing frames.
			for(int i=transform.childCount-1; i >= 0; i--){
				Transform t = transform.GetChild(i);
				DestroyImmediate(t.gameObject);
			}
			
			//render the frame.
			List<FrameEntry> frameData = frameInfo[frameIndex];
			
			//generate some lists for the unified mesh creation function.
			string[] frameParts = new string[frameData.Count];
			Matrix4x4[] transforms = new Matrix4x4[frameData.Count];
			for(int i=0; i<frameData.Count; i++)
			{
				FrameEntry entry = frameData[i];
				
				// Part names are suffixed to match the sprite names in the sheet.
				frameParts[i] = entry.name + "::1";
				Matrix4x4 newMatrix = Matrix4x4.identity;
				newMatrix.m00 = entry.a;
				newMatrix.m01 = entry.b;
				newMatrix.m10 = entry.c;
				newMatrix.m11 = entry.d;
				newMatrix.m03 = entry.tx;
				// Flash y grows downward and Unity y grows upward, so the translation is negated.
				newMatrix.m13 = -entry.ty;
				transforms[i] = newMatrix;
			}
			
			//build a unified mesh and renderer for the sequence to skip dynamic batching.
			GameObject frameSprite = sprites.getUnifiedGameObject( frameParts, transforms );

			frameSprite.transform.parent = gameObject.transform;
			frameSprite.transform.position = transform.position;
			// The parent's scale already applies to its child, so the child keeps a scale of 1.
			frameSprite.transform.localScale = new Vector3(1,1,1);

			lastFrameRef = frameIndex;
		}
	}
}
