/*
 * Simulates one dropped pickup. It launches with a random velocity plus a push along its forward,
 * falls under gravity through the voxel world, and bounces on landable cubes until a sleep timer
 * runs out; after that it only slides to rest. Positions are kept in local Unity space and turned
 * into world cube coordinates using the frustum origin captured in Start. SetType stores the item
 * and remaps the mesh UVs into the terrain texture atlas. It does this through six per-face
 * helpers that share the same tile arithmetic and differ only in the texture lookup and the four
 * vertex slots they write.
 */
using UnityEngine;

public class CollectableScript : MonoBehaviour {

	/// <summary>
	/// World origin of the player frustum, added to floored local coordinates to get cube
	/// coordinates.
	/// </summary>
	public long mnOffsetX, mnOffsetY, mnOffsetZ;
	public Vector3 mUnityPosition;
	public Vector3 mVel;

	public ParticleSystem DustParticles;

	/// <summary>
	/// Set once the sleep timer expires; the manager's UpdateCollision only pulls or collects
	/// pickups with this flag set.
	/// </summary>
	public bool mbOnGround;
	private bool mbDoneDust;

	public ushort mType;
	public int mnCount;

	public float mrLife = 300;
	public float mrGravity = -5.0f;
	public float mrFloorOffset = 0.125f;
	public float mrSpeed = 0.0125f;

	public string Info = string.Empty;
	private float lrNameScale = 4.0f;

	/// <summary>
	/// Counts down while resting on a landable cube and resets to one second whenever the pickup is
	/// airborne. It starts at zero, so a pickup whose first sample is already landable settles on
	/// that frame.
	/// </summary>
	private float mrSleepTime;
	/// <summary>
	/// Seconds since Start; the manager reads it for its two-second pickup delay.
	/// </summary>
	public float mrAwakeTime;

	// Use this for initialization
	public void SetType(ushort lType, int lnCount)
	{
		mType = lType;
		mnCount = lnCount;

		// The type becomes the atlas lookup key, and the sub-value is fixed at 0.
		SetUV(lType, 0);
	}

	void Start () {

		mbOnGround = false;

		WorldFrustrum lFrustrum = WorldScript.instance.mPlayerFrustrum;
		mnOffsetX = lFrustrum.mOriginX;
		mnOffsetY = lFrustrum.mOriginY;
		mnOffsetZ = lFrustrum.mOriginZ;

		mUnityPosition = transform.position;

		// Integer Random.Range excludes its upper bound. With the default mrSpeed of 0.0125, x and
		// z fall in -1.25 to 1.2375 and y in 0 to 3.1125, before eight units along forward are
		// added.
		mVel.x = Random.Range(-100,100) * mrSpeed;
		mVel.y = Random.Range(0,250) * mrSpeed;
		mVel.z = Random.Range(-100,100) * mrSpeed;

		mVel += transform.forward * 8;

		mrAwakeTime =0.00f;
	}

	void SetUV(int lnWhich, ushort lValue)
	{
		float lnMatPix = TerrainUV.lnMatPix;
		// The atlas is addressed as tiles of 146 pixels, 14 per row (lnSpan in the helpers); with
		// a zero gutter the corners get no inset.
		int lnTotalPix = 146;
		int lnGutter = 0;
		
		//Grab the uv's, we need to change them to atlas.
		Vector2[] theUVs;
		
		// Reading MeshFilter.mesh gives this object its own mesh instance, so the UV edit does not
		// affect other users of the prefab mesh.
		Mesh lMesh = transform.GetComponent<MeshFilter>().mesh;
		theUVs = lMesh.uv;
		
		
		//And form the result
		SetFrontUV (lnWhich, lValue, lnMatPix, lnTotalPix, lnGutter, ref theUVs);
		SetBackUV (lnWhich,  lValue, lnMatPix, lnTotalPix, lnGutter, ref theUVs );
		SetLeftUV (lnWhich, lValue, lnMatPix, lnTotalPix, lnGutter, ref theUVs );
		SetRightUV (lnWhich, lValue, lnMatPix, lnTotalPix, lnGutter, ref theUVs );
		
		
		
		SetBotUV (lnWhich, lValue, lnMatPix, lnTotalPix, lnGutter, ref theUVs );
		SetTopUV (lnWhich, lValue, lnMatPix, lnTotalPix, lnGutter, ref theUVs );
		
		// Mesh.uv returns a copy, so the edited array only takes effect once it is assigned back.
		lMesh.uv = theUVs;
	}
	
	
	//A quader has to have the uv's set to how the atlas seems fit:   
	
	public void SetFrontUV(int lnWhich, ushort lValue, float lnMatPix, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
	{
		int lnSpan = 14;
		
		int lnIndex = TerrainData.GetSideTexture (lnWhich, lValue);
		
		//What is the texture now?
		int lnXIndex = lnIndex % lnSpan;
		// Tile index to grid position: index 30 gives column 30 % 14 = 2 and row 30 / 14 = 2, so
		// startX and startY are both 292.
		int lnYIndex = lnIndex / lnSpan;
		
		int startX = (lnTotalPix * lnXIndex);
		int startY = (lnTotalPix * lnYIndex);
		
		startX += lnGutter/2;
		startY -= lnGutter/2;
		
		// Pixel rows count down from the top while V counts up from the bottom. Moving to the
		// tile's far row before the flip gives its lower V: row 2 gives startY 438 and startV = 1
		// - 438 / lnMatPiy.
		startY += lnTotalPix;
		
		float startU, startV;
		float endU, endV;
		
		startU = startX/(TerrainUV.lnMatPix);
		startV = startY/(TerrainUV.lnMatPiy);
		
		startV = 1.00f - startV;
		
		// The tile's extent in UV comes from TerrainUV rather than from lnTotalPix.
		endU = startU + TerrainUV.lrUVSizeX;
		endV = startV + TerrainUV.lrUVSizeY;
		
		
		// Front uses vertices 0 to 3. The other faces write bottom 4, 5, 8, 9; back 6, 7, 10, 11;
		// top 12 to 15; left 16 to 19; right 20 to 23. The mesh therefore needs at least 24 UVs.
		theUVs [2] = new Vector2 (startU, startV);
		theUVs [3] = new Vector2 (endU, startV);
		theUVs [0] = new Vector2 (startU, endV);
		theUVs [1] = new Vector2 (endU, endV);
		
	}
	
	//Back clockwise about Z axis.
	//A quader has to have the uv's set to how the atlas seems fit:   
	
	public void SetBackUV(int lnWhich, ushort lValue, float lnMatPix, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
	{
		int lnSpan = 14;
		
		int lnIndex = TerrainData.GetSideTexture (lnWhich, lValue);
		
		//What is the texture now?
		int lnXIndex = lnIndex % lnSpan;
		int lnYIndex = lnIndex / lnSpan;
		
		int startX = (lnTotalPix * lnXIndex);
		int startY = (lnTotalPix * lnYIndex);
		
		startX += lnGutter/2;
		startY -= lnGutter/2;
		
		startY += lnTotalPix;
		
		float startU, startV;
		float endU, endV;
		
		startU = startX/(TerrainUV.lnMatPix);
		startV = startY/(TerrainUV.lnMatPiy);
		
		startV = 1.00f - startV;
		
		endU = startU + TerrainUV.lrUVSizeX;
		endV = startV + TerrainUV.lrUVSizeY;
		
		
		theUVs [10] = new Vector2 (startU, startV);
		theUVs [11] = new Vector2 (endU, startV);
		theUVs [6] = new Vector2 (startU, endV);
		theUVs [7] = new Vector2 (endU , endV);
		
	}
	
	
	//A quader has to have the uv's set to how the atlas seems fit:   
	
	public void SetLeftUV(int lnWhich, ushort lValue, float lnMatPix, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
	{
		int lnSpan = 14;
		
		int lnIndex = TerrainData.GetSideTexture (lnWhich, lValue);
		
		//What is the texture now?
		int lnXIndex = lnIndex % lnSpan;
		int lnYIndex = lnIndex / lnSpan;
		
		int startX = (lnTotalPix * lnXIndex);
		int startY = (lnTotalPix * lnYIndex);
		
		startX += lnGutter/2;
		startY -= lnGutter/2;
		
		startY += lnTotalPix;
		
		float startU, startV;
		float endU, endV;
		
		startU = startX/(TerrainUV.lnMatPix);
		startV = startY/(TerrainUV.lnMatPiy);
		
		startV = 1.00f - startV;
		
		endU = startU + TerrainUV.lrUVSizeX;
		endV = startV + TerrainUV.lrUVSizeY;
		
		
		theUVs [16 + 3] = new Vector2 (startU, startV);
		theUVs [16 + 1] = new Vector2 (endU, startV);
		theUVs [16 + 0] = new Vector2 (startU, endV);
		theUVs [16 + 2] = new Vector2 (endU , endV);
		
	}
	
	//A quader has to have the uv's set to how the atlas seems fit:   
	
	public void SetRightUV(int lnWhich, ushort lValue, float lnMatPix, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
	{
		int lnSpan = 14;
		
		int lnIndex = TerrainData.GetSideTexture (lnWhich, lValue);
		
		//What is the texture now?
		int lnXIndex = lnIndex % lnSpan;
		int lnYIndex = lnIndex / lnSpan;
		
		int startX = (lnTotalPix * lnXIndex);
		int startY = (lnTotalPix * lnYIndex);
		
		startX += lnGutter/2;
		startY -= lnGutter/2;
		
		startY += lnTotalPix;
		
		float startU, startV;
		float endU, endV;
		
		startU = startX/(TerrainUV.lnMatPix);
		startV = startY/(TerrainUV.lnMatPiy);
		
		startV = 1.00f - startV;
		
		endU = startU + TerrainUV.lrUVSizeX;
		endV = startV + TerrainUV.lrUVSizeY;
		
		
		theUVs [20 + 3] = new Vector2 (startU, startV);
		theUVs [20 + 1] = new Vector2 (endU, startV);
		theUVs [20 + 0] = new Vector2 (startU, endV);
		theUVs [20 + 2] = new Vector2 (endU , endV);
		
	}
	
	
	//A quader has to have the uv's set to how the atlas seems fit:   
	
	public void SetTopUV(int lnWhich, ushort lValue, float lnMatPix, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
	{
		//What do we care?  We care that we have the total width and height of the image.  We just need to know how many images wide,
		//How many images high.
		
		int lnSpan = 14;
		
		// Top reads GetTopTexture, so a type can show a different tile on top than on its sides.
		int lnIndex = TerrainData.GetTopTexture (lnWhich, lValue);
		
		//What is the texture now?
		int lnXIndex = lnIndex % lnSpan;
		int lnYIndex = lnIndex / lnSpan;
		
		int startX = (lnTotalPix * lnXIndex);
		int startY = (lnTotalPix * lnYIndex);
		
		startX += lnGutter/2;
		startY -= lnGutter/2;
		
		startY += lnTotalPix;
		
		float startU, startV;
		float endU, endV;
		
		startU = startX/(TerrainUV.lnMatPix);
		startV = startY/(TerrainUV.lnMatPiy);
		
		startV = 1.00f - startV;
		
		endU = startU + TerrainUV.lrUVSizeX;
		endV = startV + TerrainUV.lrUVSizeY;
		
		
		theUVs [12 + 3] = new Vector2 (startU, startV);
		theUVs [12 + 1] = new Vector2 (endU, startV);
		theUVs [12 + 0] = new Vector2 (startU, endV);
		theUVs [12 + 2] = new Vector2 (endU , endV);
		
	}
	
	public void SetBotUV(int lnWhich, ushort lValue, float lnMatPix, int lnTotalPix, int lnGutter, ref Vector2[] theUVs)
	{
		// Bottom reads GetBottomTexture; its slots interleave with the back face's.
		int lnSpan = 14;
		
		//Given the remaining UVs, find it in all textures
		int lnIndex = TerrainData.GetBottomTexture (lnWhich, lValue);
		
		//What is the texture now?
		int lnXIndex = lnIndex % lnSpan;
		int lnYIndex = lnIndex / lnSpan;
		
		int startX = (lnTotalPix * lnXIndex);
		int startY = (lnTotalPix * lnYIndex);
		
		startX += lnGutter/2;
		startY -= lnGutter/2;
		
		startY += lnTotalPix;
		
		float startU, startV;
		float endU, endV;
		
		startU = startX/(TerrainUV.lnMatPix);
		startV = startY/(TerrainUV.lnMatPiy);
		
		startV = 1.00f - startV;
		
		endU = startU + TerrainUV.lrUVSizeX;
		endV = startV + TerrainUV.lrUVSizeY;
		
		
		theUVs [4] = new Vector2 (startU, startV);
		theUVs [5] = new Vector2( endU, startV);
		theUVs [8] = new Vector2 (startU, endV);
		theUVs [9] = new Vector2( endU , endV);
		
	}
	



	// Update is called once per frame
	void Update () {

		// Awake time keeps advancing in every state, including after settling.
		mrAwakeTime += Time.deltaTime;

		if(mbOnGround)
		{
			// Once settled, no cube is checked. Leftover velocity, such as the manager's magnet
			// pull, moves the pickup and shrinks by 5% per frame.
			if(mVel != Vector3.zero)
			{
				Vector3 lNextPos = mVel * Time.deltaTime;
	
				mUnityPosition += lNextPos;

				transform.position = mUnityPosition;

				mVel *= 0.95f;
			}
			return;
		}


		Vector3 lNextPos2 = mVel * Time.deltaTime;

		mUnityPosition += lNextPos2;

		// Flooring gives the containing cell; y is sampled mrFloorOffset below the centre so the
		// cube under the pickup is tested.
		long lnX = (mnOffsetX + (long) Mathf.Floor(mUnityPosition.x));
		long lnY = (mnOffsetY + (long) Mathf.Floor(mUnityPosition.y - mrFloorOffset));
		long lnZ = (mnOffsetZ + (long) Mathf.Floor(mUnityPosition.z));

		// Empty cube 0 and types 1 and 62 all count as not landable, so the pickup keeps falling
		// through them.
		ushort lCube = WorldScript.instance.GetCube(lnX,lnY,lnZ);
		bool lbBad = false;

		//Add commonly places that we don't want to land on.
		if(lCube == 1)
		{
			lbBad = true;
		}

		if(lCube == 62)
		{
			lbBad = true;
		}

		if(lCube == 0)
		{
			mVel.y += mrGravity * Time.deltaTime;
			mrSleepTime = 1.00f;
		}
		else if (lbBad)
		{
			mVel.y += mrGravity * Time.deltaTime;
			mrSleepTime = 1.00f;
		}
		else
		{
			if(mbDoneDust == false)
			{
				// Dust is emitted on the first landing only.
				DustParticles.transform.position = mUnityPosition;
				
				DustParticles.Emit(25);

				mbDoneDust = true;
			}
	

			// A landing reverses vertical velocity and keeps a quarter of the whole vector:
			// falling at 4 units per second rebounds at 1, so bounces shrink until the timer
			// settles it.
			mVel.y = - mVel.y;
			mVel *= 0.25f;

			mrSleepTime -= Time.deltaTime;

			//Sleep.
			if(mrSleepTime  < 0.00f)
			{
				mbOnGround = true;
				mVel = Vector3.zero;
			}
		}

		// Rolls about Z in step with height, a quarter turn per unit, so it tumbles while falling;
		// settled pickups return before reaching this.
		transform.rotation = Quaternion.AngleAxis( (0.5f + transform.position.y) * 90, Vector3.forward);

		transform.position = mUnityPosition;

	}

	public void xOnGUI()
	{
		// Labels airborne pickups with their sleep timer.
		Info = mrSleepTime.ToString("F2");
		
		if(mbOnGround)
			return;
		
		if(Camera.current == null)
		{
			return;
		}
		
		Vector3 lWorldPos = transform.position;
		
		Vector3 v3Pos = Camera.current.WorldToScreenPoint(lWorldPos);
		
		// A negative z from WorldToScreenPoint means the point is behind the camera.
		if(v3Pos.z < 0)
		{
			return;
		}
		
		// Screen space has y up from the bottom, while GUI rects measure y down from the top.
		v3Pos.y = Camera.current.GetScreenHeight() - v3Pos.y;
		
		
		string lName = Info;
		float lNameOffset = lName.Length;
		
		// The box is 8 pixels wide per character, centred on the point, and 24 pixels tall, drawn
		// above it.
		lNameOffset *= lrNameScale;
		
		GUI.Box (new Rect(v3Pos.x - lNameOffset, v3Pos.y - 24, lNameOffset * 2, 24), lName);
	}
}
