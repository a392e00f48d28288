/*
 * Loads every sprite at a resources path into an array and a name-keyed dictionary, and reloads
 * only when the sheet name differs from the one last loaded. It then turns named sprites into
 * textured quads measured in pixels. getUnifiedMesh packs one quad per name into a single mesh,
 * each with its own matrix, and getUnifiedGameObject wraps that mesh in a renderer. getAsMesh and
 * getAsGameObject do the same for one sprite. The UVs are computed against the texture of the
 * first loaded sprite, so every sprite is assumed to sit on that one texture.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using library.sys;

namespace library.render
{
	[Serializable]
	public class SpriteCollection
	{
		//the loaded data.
		private Sprite[] sprites;
		
		//dictionary reference to the data.
		private Dictionary<String,Sprite> spriteDict;
		
		//the sheet to load as an asset.
		[SerializeField]
		public string _sheetName;
		
		//cached copy of the original to base loder off of.
		private string oldSheet;
		
		/// <summary>
		/// The constructor loads at once. A collection restored by serialization has a null
		/// spriteDict, so the lookups below load it on first use.
		/// </summary>
		public SpriteCollection( String spritesheet )
		{
			_sheetName = spritesheet;
			loadSheet();
		}
		
		public string sheetName
		{
			get{
				return _sheetName;
			}set{
				// Each set calls loadSheet, but loadSheet does nothing if the name matches the
				// sheet already loaded.
				_sheetName = value;
				loadSheet();
			}
		}
		
		private void loadSheet()
		{
			if( oldSheet == _sheetName ){
				return;
			}
			
			// A fresh dictionary drops names from any earlier sheet. Sprite names within a sheet
			// must be unique, or Add throws.
			spriteDict = new Dictionary<string, Sprite>();
			sprites = Resources.LoadAll<Sprite>( _sheetName );
			for(int i=0; i<sprites.Length; i++){
				spriteDict.Add( sprites[i].name, sprites[i] );
			}
			oldSheet = _sheetName;
		}
		
		//check the existance of the sprite.
		public bool containsSprite( String name )
		{
			if( spriteDict == null ){
				loadSheet();
			}
			
			return spriteDict.ContainsKey(name);
		}
		
		public Sprite GetSprite( String name )
		{
			if( spriteDict == null ){
				loadSheet();
			}
			
			if( spriteDict.ContainsKey(name) ){
				return spriteDict[name];
			}
			
			// A name that is not found returns the default sprite from Assets, not null. So
			// getTextureBounds reaches its unit-rect fallback only if that default is null.
			return Assets.getInstance().getDefaultSprite();
		}
		
		public Texture2D getSourceTexture()
		{
			if( spriteDict == null ){
				loadSheet();
			}
			
			// Only the first sprite's texture is returned. The mesh builders divide pixel rects by
			// its size.
			if(sprites != null && sprites.Length > 0 ){
				return sprites[0].texture;
			}
			
			return null;
		}
		
		public Rect getTextureBounds(string name)
		{
			Sprite s = GetSprite(name);
			if( s != null ){
				return s.rect;
			}
			return new Rect(0,0,1,1);
		}
		
		//create a mesh.
		public Mesh getAsMesh( string name, Matrix4x4 transform )
		{
			//build a simple mesh, square and map the UV position off of the texture size and the rect.
			int[] triangles = {0,1,2,0,2,3};
			
			Texture texture = getSourceTexture ();
			Rect bounds = getTextureBounds( name );
			Sprite sprite = GetSprite( name );
			
			// The pixel rect is mapped to 0..1 texture space. For example, x = 64 and width = 32
			// on a 256-wide texture give u from 0.25 to 0.375.
			float toppixel = bounds.x / texture.width;
			float leftpixel = bounds.y / texture.height;
			float rightpixel = (bounds.width+bounds.x) / texture.width;
			float bottompixel = (bounds.height+bounds.y) / texture.height;
			
			//this center calculation is a blind hack.
			Bounds b = sprite.bounds;
			// This places the quad against the sprite's pivot. For a sprite whose bounds are
			// centred on zero, xc = 0.5, and multiplying by a width of -32 gives -16, so the quad
			// spans -16 to 16.
			float xc = -b.center.x / b.extents.x / 2 + 0.5f;
			float yc = -b.center.y / b.extents.y / 2 + 0.5f;
			xc *= -bounds.width;
			yc *= -bounds.height;
			
			Vector3[] verts = new Vector3[4];
			verts[0] = new Vector3( xc, yc, 0 );
			verts[1] = new Vector3( xc, yc + bounds.height, 0 );
			verts[2] = new Vector3( xc + bounds.width, yc + bounds.height, 0 );
			verts[3] = new Vector3( xc + bounds.width, yc, 0 );
			
			Vector2[] uvs = new Vector2[4];
			uvs[0] = new Vector2(toppixel,leftpixel);
			uvs[1] = new Vector2(toppixel,bottompixel);
			uvs[2] = new Vector2(rightpixel,bottompixel);
			uvs[3] = new Vector2(rightpixel,leftpixel);
			
			Vector3[] newVert = new Vector3[verts.Length];
			for(int i=0; i < verts.Length; i++){
				// MultiplyPoint applies the matrix's translation as well as its rotation and
				// scale.
				newVert[i] = transform.MultiplyPoint(verts[i]);
			}
			
			Mesh mesh = new Mesh();
			mesh.vertices = newVert;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			
			mesh.RecalculateNormals();
			
			return mesh;
		}
		
		//get a unified mesh for batching optimizations.
		public Mesh getUnifiedMesh( string[] sprites, Matrix4x4[] transforms  )
		{
			//sprites, string list for meshes.
			int spriteCount = sprites.Length;
			
			int[] triangles = new int[spriteCount*6];
			Vector2[] uvs = new Vector2[spriteCount*4];
			Vector3[] verts = new Vector3[spriteCount*4];
			Texture texture = getSourceTexture ();
			
			//cache the core items for the mesh creation.
			for(int i=0; i<spriteCount; i ++){
				// transforms is indexed in step with sprites, so it needs at least spriteCount
				// entries.
				string sprite = sprites[i];
				Sprite master = GetSprite( sprite );
				Rect bounds = getTextureBounds( sprite );
				Bounds b = master.bounds;
				
				float toppixel = bounds.x / texture.width;
				float leftpixel = bounds.y / texture.height;
				float rightpixel = (bounds.width+bounds.x) / texture.width;
				float bottompixel = (bounds.height+bounds.y) / texture.height;
				
				float xc = -b.center.x / b.extents.x / 2 + 0.5f;
				float yc = -b.center.y / b.extents.y / 2 + 0.5f;
				xc *= -bounds.width;
				yc *= -bounds.height;
				
				int vertoffset = i*4;
				// Each quad has four vertices and six indices.
				int trioffset = i*6;
				
				//add the uv coordinates in for this part of the mesh.
				uvs[vertoffset]   = new Vector2(toppixel,leftpixel);
				uvs[vertoffset+1] = new Vector2(toppixel,bottompixel);
				uvs[vertoffset+2] = new Vector2(rightpixel,bottompixel);
				uvs[vertoffset+3] = new Vector2(rightpixel,leftpixel);
				
				//add in the triangle indexes.
				triangles[trioffset]   = 0+vertoffset;
				// Vertex indices are offset per quad. For i = 2, the triangles are 8,9,10 and
				// 8,10,11, the same two-triangle split that getAsMesh uses.
				triangles[trioffset+1] = 1+vertoffset;
				triangles[trioffset+2] = 2+vertoffset;
				triangles[trioffset+3] = 0+vertoffset;
				triangles[trioffset+4] = 2+vertoffset;
				triangles[trioffset+5] = 3+vertoffset;
				
				//transform the verts by the transformation matrixes provided.
				Matrix4x4 transform = transforms[i];
				// The corners use the same pivot maths as getAsMesh, and the matrix maps them
				// straight into the combined mesh's space.
				verts[vertoffset] = transform.MultiplyPoint( new Vector3( xc, yc, 0 ) );
				verts[vertoffset+1] = transform.MultiplyPoint( new Vector3( xc, yc + bounds.height, 0 ) );
				verts[vertoffset+2] = transform.MultiplyPoint( new Vector3( xc + bounds.width, yc + bounds.height, 0 ) );
				verts[vertoffset+3] = transform.MultiplyPoint( new Vector3( xc + bounds.width, yc, 0 ) );
			}
			
			Mesh mesh = new Mesh();
			mesh.vertices = verts;
			mesh.uv = uvs;
			mesh.triangles = triangles;
			
			mesh.RecalculateNormals();
			
			return mesh;
		}
		
		public GameObject getUnifiedGameObject( string[] sprites, Matrix4x4[] transforms )
		{
			Texture texture = getSourceTexture();
			Mesh mesh = getUnifiedMesh(sprites, transforms);
			
			//generate a package with textures.
			GameObject go = new GameObject( "mesh", new Type[] { typeof(MeshRenderer),typeof(MeshFilter) } );
			go.renderer.castShadows = false;
			go.renderer.receiveShadows = false;
			
			Shader shader = Shader.Find("Zenrilio/Transparent");
			// Reading renderer.material gives this renderer its own material instance. The texture
			// and shader set next therefore change only this object.
			go.renderer.material = go.renderer.sharedMaterials[0];
			go.renderer.material.mainTexture = texture;
			go.renderer.material.shader = shader;
			
			// The object is created at the world origin. The caller parents and positions it
			// afterwards.
			go.transform.position = new Vector3(0,0,0); //world space in this case.
			
			go.GetComponent<MeshFilter>().mesh = mesh;
			
			return go;
		}
		
		public GameObject getAsGameObject( string name, Matrix4x4 transform )
		{
			Texture texture = getSourceTexture();
			Mesh mesh = getAsMesh( name, transform );
			
			//generate a package with textures.
			GameObject go = new GameObject( name, new Type[] { typeof(MeshRenderer),typeof(MeshFilter) } );
			go.renderer.castShadows = false;
			go.renderer.receiveShadows = false;
			// The single-sprite object is named after its sprite. It is given a different shader
			// from the one used by getUnifiedGameObject.
			Shader shader = Shader.Find("Unlit/Transparent");
			go.renderer.material = go.renderer.sharedMaterials[0];
			go.renderer.material.mainTexture = texture;
			go.renderer.material.shader = shader;
			
			go.transform.position = new Vector3(0,0,0); //world space in this case.
			
			go.GetComponent<MeshFilter>().mesh = mesh;
			
			return go;
		}
		
	}
}
