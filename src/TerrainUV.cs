using UnityEngine;
using System;

public class TerrainUV : MonoBehaviour	
{
public static	float	lnMatPix		= 2044;
public static	float	lnMatPiy		= 4088;

//NEW ipad style top left corners 32;32 512;512 128;128 - packed tight
private static	int		lnTilePix		= 128;					//tile size just the icon no padding
/// <summary>
/// Static initialisers run in text order, so lnTilePix must stay declared above these fields.
/// </summary>
private static	int		lnTotalPix		= lnTilePix + 18;
private static	int		lnGutter		= lnTotalPix - lnTilePix;	//y: 18 gutter

/// <summary>
/// Each cell is 146 px: 14 columns (14*146 = 2044) and 28 rows (28*146 = 4088).
/// </summary>
public static 	int		lnTilesX		= (int)(lnMatPix / lnTotalPix);
public static 	int		lnTilesY		= (int)(lnMatPiy / lnTotalPix);
/// <summary>
/// Each UV size covers a whole cell including its gutter: 1/14 wide and 1/28 tall.
/// </summary>
public static 	float	lrUVSizeX		= 1.0f/lnTilesX;
public static 	float	lrUVSizeY		= 1.0f/lnTilesY;

public static Rect GetTerrainSideUV(int lnIndex, ushort lValue)
{
	//Texture Rect
	Rect uv			= new Rect(0, 0, lrUVSizeX, lrUVSizeY);

	int lnSideId	= TerrainData.GetSideTexture(lnIndex, lValue);
	
	//Convert to silly styles
	int 	lnX0	= lnSideId % lnTilesX;	
	int 	lnY0	= lnSideId / lnTilesX;	
	//Convert Cube Id to Texture coords in pixels
	int lnPixX0		= lnTotalPix * lnX0;
	int lnPixY0		= lnTotalPix * lnY0;
	
	//Offset to edge of image
	lnPixY0			+= lnTotalPix;
	
	//Convert to UV
	float lrUVX		= (float)lnPixX0 / lnMatPix;
	float lrUVY		= (float)lnPixY0 / lnMatPiy;
	
	//Flip Y to bottom Left convention
	lrUVY			= 1 - lrUVY;

	//Encode Result back to Rect
	uv.x			= lrUVX;
	uv.y			= lrUVY;
	
	return	uv;
}

public static Rect GetTerrainUV(int lnCubeId)
{
	//Texture Rect
	Rect uv			= new Rect(0, 0, lrUVSizeX, lrUVSizeY);
	
	//Convert to silly styles
	int lnX0		= lnCubeId % lnTilesX;
	int lnY0		= lnCubeId / lnTilesX;
	
	//Convert Cube Id to Texture coords in pixels
	int lnPixX0		= lnTotalPix * lnX0;
	int lnPixY0		= lnTotalPix * lnY0;
	
	//Offset Gutter to edge of image
	lnPixX0			+= lnGutter / 2;
	// Worked example, id 15: column 1 and row 1 give x = 146+9 = 155 px and y = 146-9+146 = 283
	// px. In UV that is (0.0758, 1-0.0692 = 0.9308).
	lnPixY0			-= lnGutter / 2;
	lnPixY0			+= lnTotalPix;
	
	//Convert to UV
	float lrUVX		= (float)lnPixX0 / lnMatPix;
	float lrUVY		= (float)lnPixY0 / lnMatPiy;
	
	//Flip Y to bottom Left convention
	lrUVY			= 1 - lrUVY;

	//Encode Result back to Rect
	uv.x			= lrUVX;
	uv.y			= lrUVY;
	
	return	uv;
}
}
