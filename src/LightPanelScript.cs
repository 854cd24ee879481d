/*
 * Edits the light that the local player has selected, using sliders for color, intensity and
 * range, checkboxes for the shadow mode, and labels for feedback. Update works as a small state
 * machine. On the first frame it finds the controls by object name. On later frames it copies the
 * selected light into the controls until that succeeds, and after that it writes the controls back
 * into the light every frame. OnEnable clears the loaded flag, so each time the panel opens it
 * reads the current light again before writing.
 */
using UnityEngine;

public class LightPanelScript : MonoBehaviour 
{
	private UISlider mRedSlider;
	private UISlider mGreenSlider;
	private UISlider mBlueSlider;
	private UISlider mIntensitySlider;
	private UISlider mRangeSlider;
	
	
	private UICheckbox mMorningCheck;
	private UICheckbox mDaytimeCheck;
	private UICheckbox mEveningCheck;
	private UICheckbox mNightCheck;
	
	private UILabel Light_Warnings_Label;
	private UISprite Light_Hue_Indicator;
	
	private UILabel RangeLabel;
	private UILabel IntensityLabel;
	
	private UICheckbox ShadowsNone;
	private UICheckbox ShadowsSoft;
	private UICheckbox ShadowsHard;

	bool mbConfigured;
	/// <summary>
	/// Set only after a light has been read successfully, so writing never starts from slider
	/// values that belong to another light.
	/// </summary>
	bool mbUpdatedFromLight;
	
	void Start () 
	{
	
	}
	
	// Update is called once per frame
	 void Update () 
	{
		if (!mbConfigured)
		{
			Configure();
		}
		else if (!mbUpdatedFromLight)
		{
			UpdateFromLight();
		}
		else
		{
			// validate that the local player has a block selected, and it's a light
			LocalPlayerScript lLPS = WorldScript.instance.localPlayerInstance;
			ConfigurableLight lLight = lLPS.mPlayerBlockPicker.selectedEntity as ConfigurableLight;
			// If nothing is selected, or the selection is not a light, the frame logs a message
			// and leaves the light unchanged.
			if (lLight == null)
			{
				Console.Log ("You must have a ConfigurableLight selected");
				return;
			}
			
			// Sliders run from 0 to 1 and are scaled back to light units with the same factors
			// that UpdateFromLight divides by; for example, a range slider at 0.25 gives a range
			// of 64, and an intensity slider at 0.5 gives an intensity of 4.
			float lrConvertedRange = mRangeSlider.sliderValue * 256.0f;
			lLight.SetRange(lrConvertedRange);
			lLight.SetIntensity(mIntensitySlider.sliderValue * 8.0f);
			lLight.SetColor( mRedSlider.sliderValue, mGreenSlider.sliderValue, mBlueSlider.sliderValue); 
			
			// The checkboxes are tested in the order Hard, Soft, None, so if more than one is
			// checked, the last one tested wins.
			if (ShadowsHard.isChecked)
			{
				lLight.SetShadows(LightShadows.Hard); 
			}
			
			if (ShadowsSoft.isChecked)
			{
				lLight.SetShadows(LightShadows.Soft); 
			}
			
			if (ShadowsNone.isChecked)
			{
				lLight.SetShadows(LightShadows.None); 
			}
			
			Light_Hue_Indicator.color = new Color (mRedSlider.sliderValue,mGreenSlider.sliderValue,mBlueSlider.sliderValue,1.0f); 
			// The warning text is rebuilt every frame. A shadow message replaces the default text,
			// and a range above 10 appends a further warning, so soft shadows with a range of 64
			// show both messages.
			Light_Warnings_Label.text = "Light is configured optimally";
			if (lLight.mShadows == LightShadows.Hard) { Light_Warnings_Label.text = "Shadows can be slow\n"; }
			if (lLight.mShadows == LightShadows.Soft) { Light_Warnings_Label.text = "Soft Shadows are very slow - uses sparingly\n"; }
			if (lLight.mRange > 10) { Light_Warnings_Label.text += "Warning, large light sizes can have adverse performance"; }
			
			IntensityLabel.text = lLight.mIntensity.ToString("F2");
			RangeLabel.text = lLight.mRange.ToString("F2");
		}
	}

	void UpdateFromLight()
	{
		// validate that the local player has a block selected, and it's a light
		LocalPlayerScript lLPS = WorldScript.instance.localPlayerInstance;
		ConfigurableLight lLight = lLPS.mPlayerBlockPicker.selectedEntity as ConfigurableLight;
		if (lLight == null)
		{
			Console.Log ("You must have a ConfigurableLight selected");
			return;
		}
		
		mRedSlider.sliderValue = lLight.mrRed;
		mGreenSlider.sliderValue = lLight.mrGreen ;
		mBlueSlider.sliderValue = lLight.mrBlue;
		
		// These divisions use the same factors as the write path, so a light with a range of 128
		// puts the slider at 0.5.
		mRangeSlider.sliderValue = lLight.mRange / 256.0f;
		mIntensitySlider.sliderValue = lLight.mIntensity / 8.0f;
		
		// All three boxes are cleared first, so that afterwards exactly one matches the light's
		// shadow mode.
		ShadowsHard.isChecked = false;
		ShadowsSoft.isChecked = false;
		ShadowsNone.isChecked = false;
		if (lLight.mShadows == LightShadows.Hard)
		{
			ShadowsHard.isChecked = true;
		}
		if (lLight.mShadows== LightShadows.Soft)
		{
			ShadowsSoft.isChecked = true;
		}
		if (lLight.mShadows == LightShadows.None)
		{
			ShadowsNone.isChecked = true;
		}
		
		mbUpdatedFromLight = true;
	}

	void OnEnable()
	{
		mbUpdatedFromLight = false;
	}
	
	void Configure()
	{
		mRedSlider = GameObject.Find("Red_Slider").GetComponent<UISlider>();
		mGreenSlider = GameObject.Find("Green_Slider").GetComponent<UISlider>();
		mBlueSlider = GameObject.Find("Blue_Slider").GetComponent<UISlider>();
		mBlueSlider.numberOfSteps = 256;
		mRedSlider.numberOfSteps = 256;
		mGreenSlider.numberOfSteps = 256;
		mIntensitySlider = GameObject.Find("Intensity_Slider").GetComponent<UISlider>();
		mIntensitySlider.numberOfSteps = 64;
		
		mRangeSlider = GameObject.Find("Range_Slider").GetComponent<UISlider>();
		mRangeSlider.numberOfSteps = 512;
		
		ShadowsNone = GameObject.Find("Checkbox_None").GetComponent<UICheckbox>();
		ShadowsSoft = GameObject.Find("Checkbox_Soft").GetComponent<UICheckbox>();
		ShadowsHard = GameObject.Find("Checkbox_Hard").GetComponent<UICheckbox>();
		
		Light_Hue_Indicator = GameObject.Find("Light_Hue_Indicator").GetComponent<UISprite>();
		Light_Warnings_Label = GameObject.Find("Light_Warnings_Label").GetComponent<UILabel>();
		
		RangeLabel = GameObject.Find("Light_Range_Label").GetComponent<UILabel>();
		IntensityLabel = GameObject.Find("Light_Intensity_Label").GetComponent<UILabel>();
		
		Light_Warnings_Label.text = "Light is configured optimally";
		
		mbConfigured = true;
	}
}
