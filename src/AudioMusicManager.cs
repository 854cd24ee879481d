/*
 * Plays a random music clip when the weather system's hour counter changes to 5 or 17. A
 * 300-second debounce blocks back-to-back tracks.
 */
using UnityEngine;

public class AudioMusicManager : MonoBehaviour {

	public AudioClip[] maMusic;

	public AudioSource mMusicSource;

	private int mnPrevHour;
	private float mrMusicDebounce;

	void Start () {

	}
	void StartRandomMusic ()
	{
		// The debounce starts at zero, so the first qualifying hour can play.
		if (mrMusicDebounce > 0)
		{
			return;
		}
		int lMusic = Random.Range (0, maMusic.Length);
		mMusicSource.PlayOneShot (maMusic [lMusic]);
		mrMusicDebounce = 300;
	}
	void Update () 
	{
		mrMusicDebounce -= Time.deltaTime;

		int lHour = (int)UniStormWeatherSystem_C.instance.hourCounter;

		if (mnPrevHour != lHour) 
		{
			mnPrevHour = lHour;
			if (lHour == 5)
			{
				StartRandomMusic ();
			}
			if (lHour == 17)
			{
				StartRandomMusic ();
			}
		}
	}
}
