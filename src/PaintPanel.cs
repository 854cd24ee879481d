/*
 * Drives the paint color picker. Three sliders choose a color with 4-bit channels (0 to 15), a hue
 * indicator shows the current color, and five swatches show recently used colors. Every change to
 * the current color is sent to the local player's painter and redrawn through UpdateHues. Other
 * scripts reach the panel through the static instance set in Awake. Closing the panel records the
 * current color in the history before hiding it.
 */
using UnityEngine;

public class PaintPanel : MonoBehaviour 
{
	public static PaintPanel instance;
	
	public GameObject HueIndicator;
	
	public GameObject sliderRed;
	public GameObject sliderGreen;
	public GameObject sliderBlue;
	
	/// <summary>
	/// Recent colors, newest at index 0, stored one channel per array; every entry starts at 15,
	/// the same as the default current color.
	/// </summary>
	private byte[] previousRed = new byte[5];
	private byte[] previousGreen = new byte[5];
	private byte[] previousBlue = new byte[5];
	
	public GameObject previous1;
	public GameObject previous2;
	public GameObject previous3;
	public GameObject previous4;
	public GameObject previous5;
	
	private byte currentRed;
	private byte currentGreen;
	private byte currentBlue;
	
	private bool inited = false;
	
	private bool ignoreSliders = false;
	void Awake () 
	{
		instance = this;
		
		byte lDefault = 15;
		currentRed = currentGreen = currentBlue = lDefault;
		for (int i =0;i < 5;i++)
		{
			previousRed[i] = 15;
			previousGreen[i] = 15;
			previousBlue[i] = 15;
		}
	}
	
	void Update()
	{
		// SetCurrentColor also sets inited, so a color loaded before the first Update is not reset
		// to full sliders.
		if (!inited)
		{
			sliderRed.GetComponent<UISlider>().sliderValue = 1.0f;
			sliderGreen.GetComponent<UISlider>().sliderValue = 1.0f;
			sliderBlue.GetComponent<UISlider>().sliderValue = 1.0f;
			
			UpdateHues();
			inited = true;
		}
	}
	
	void UpdateHues()
	{
		Color lCol;
		lCol = PlayerPainter.FromRGB(currentRed, currentGreen, currentBlue);
		
		MonoBehaviour.print ("Set color to " + lCol.r  + ", " + lCol.g  + ", " + lCol.b );
		HueIndicator.GetComponent<UISprite>().color = lCol;
		
		lCol = PlayerPainter.FromRGB(previousRed[0], previousGreen[0], previousBlue[0]);
		previous1.GetComponent<UISprite>().color = lCol;
		lCol = PlayerPainter.FromRGB(previousRed[1], previousGreen[1], previousBlue[1]);
		previous2.GetComponent<UISprite>().color = lCol;
		lCol = PlayerPainter.FromRGB(previousRed[2], previousGreen[2], previousBlue[2]);
		previous3.GetComponent<UISprite>().color = lCol;
		lCol = PlayerPainter.FromRGB(previousRed[3], previousGreen[3], previousBlue[3]);
		previous4.GetComponent<UISprite>().color = lCol;
		lCol = PlayerPainter.FromRGB(previousRed[4], previousGreen[4], previousBlue[4]);
		previous5.GetComponent<UISprite>().color = lCol;
	}
	
	void OnEnable()
	{
		
	}
	
	public void SetCurrentColor( ushort lValue )
	{
		// The value packs four bits per channel as 0x0RGB; for example, 0x0F80 gives red 15, green
		// 8 and blue 0, and the top four bits are ignored.
		byte lR = (byte)((lValue >> 8) & 0x0f);
		byte lG = (byte)((lValue >> 4) & 0x0f);
		byte lB = (byte)((lValue >> 0) & 0x0f);
		
		currentRed = lR;
		currentGreen = lG;
		currentBlue = lB;
		// While the sliders are moved from code, OnSliderChange returns early and does not
		// recompute the color from them.
		ignoreSliders = true;
		sliderRed.GetComponent<UISlider>().sliderValue = currentRed / 15.0f;
		sliderGreen.GetComponent<UISlider>().sliderValue = currentGreen / 15.0f;
		sliderBlue.GetComponent<UISlider>().sliderValue = currentBlue / 15.0f;
		ignoreSliders = false;
		
		WorldScript.instance.localPlayerInstance.mPainter.SetColor(currentRed, currentGreen, currentBlue);
		
		UpdateHues();

		inited = true;
	}
	
	void OnSliderChange()
	{
		if (ignoreSliders) return;
		UISlider slider1 = sliderRed.GetComponent<UISlider>();
		// Slider values from 0 to 1 are scaled by 15 and truncated; for example, 0.5 gives 7, and
		// only a full slider gives 15.
		byte lrr = (byte)(slider1.sliderValue * 15);
		
		UISlider slider2 = sliderGreen.GetComponent<UISlider>();
		byte lrg = (byte)(slider2.sliderValue * 15);
		
		UISlider slider3 = sliderBlue.GetComponent<UISlider>();
		byte lrb = (byte)(slider3.sliderValue * 15);
		
		currentRed = lrr;
		currentGreen = lrg;
		currentBlue = lrb;
		
		WorldScript.instance.localPlayerInstance.mPainter.SetColor(lrr, lrg, lrb);
		UpdateHues();
	}
	
	void SelectColor()
	{
		// push all old prior colors back
		int lnDup = 4;
		
		// Searches for the current color from the oldest end of the history; if there is no match,
		// the oldest entry at index 4 is the one dropped.
		for (int i = 4; i >= 0; i--)
		{
			if (previousRed[i] == currentRed && previousGreen[i] == currentGreen && previousBlue[i] == currentBlue)
			{
				lnDup = i;
				break;
			}
		}
				
		// Entries below the match shift up one place and overwrite the duplicate, while entries
		// above it stay put; for example, history A,B,C,D,E with current color C becomes
		// C,A,B,D,E.
		for (int i = lnDup; i > 0; i--)
		{
			previousRed[i] = previousRed[i - 1];
			previousGreen[i] = previousGreen[i - 1];
			previousBlue[i] = previousBlue[i - 1];
		}
		
		previousRed[0] = currentRed;
		previousGreen[0] = currentGreen;
		previousBlue[0] = currentBlue;
		
		UpdateHues();
	}
	
	public void Close()
	{
		SelectColor();
		UIManager.instance.ClosePaintPanel();
		Screen.lockCursor = true;
	}
	
	public void ClickedHue(string name)
	{
		int lnID = 0;
		try
		{
			// Swatch objects are numbered from 1 after their last '#', so a name ending in #3
			// selects index 2. If parsing fails, the index stays 0, which is the newest color.
			lnID = int.Parse(name.Substring(name.LastIndexOf('#') + 1)) - 1;
		}
		catch (System.Exception)
		{
			
		}
		
		MonoBehaviour.print ("Clicked on previous hue " + lnID) ;
		currentRed = previousRed[lnID] ;
		currentGreen = previousGreen[lnID] ;
		currentBlue = previousBlue[lnID] ;
		WorldScript.instance.localPlayerInstance.mPainter.SetColor(currentRed,currentGreen,currentBlue);
		
		ignoreSliders = true;
		sliderRed.GetComponent<UISlider>().sliderValue = currentRed / 15.0f;
		sliderGreen.GetComponent<UISlider>().sliderValue = currentGreen / 15.0f;
		sliderBlue.GetComponent<UISlider>().sliderValue = currentBlue / 15.0f;
		ignoreSliders = false;
		
		UpdateHues();
	}
}
