/*
 * Plays interface and gameplay sound effects through one shared AudioSource, which other code
 * reaches through the static instance set in Start. Every play method except Build sets the
 * source's pitch before its one-shot, often to a random range. Because the pitch is shared, Build
 * plays at whatever pitch the previous call left. Update decays two values each frame: a debounce
 * that suppresses repeated power sounds, and a pitch offset that lowers each successive ore-found
 * sound.
 */
using UnityEngine;

public class AudioHUDManager : MonoBehaviour 
{
	public AudioClip mBuildSFX;
	public AudioClip mDeleteSFX;
	public AudioClip mPickSFX;
	public AudioClip mToggleSFX;
	public AudioClip mCreativeBuild;
	public AudioClip mCreativeDelete;
	public AudioClip mPasteConfirm;
	public AudioClip mGameStart;
	public AudioClip mBlockPickup;
	public AudioClip mOrePickup;
	public AudioClip mHudClick;
	public AudioClip mHudIn;
	public AudioClip mHudOut;
	public AudioClip mPaintSplash;
	public AudioClip mBFL_Fire;
	public AudioClip mOrePing;
	public AudioClip mOreFound;

	public AudioSource mSource;

	public AudioClip mPowerAdd;
	public AudioClip mPowerRemove;

	public static AudioHUDManager instance;

	/// <summary>
	/// Set to 0.3 on every power call and reduced by frame time. A power sound plays only once this
	/// is below 0.15, so calls less than 0.15 s apart stay silent and keep resetting it.
	/// </summary>
	private float mrPowerDebounce;
	/// <summary>
	/// Grows by 0.01 per ore-found sound and shrinks by 5% each frame. Within one frame, three
	/// finds play at pitch 1.0, 0.99 and 0.98.
	/// </summary>
	private float mrOrePitch;

	void Start()
	{
		instance = this;
	}

	void Update ()
	{
		mrPowerDebounce -= Time.deltaTime;
		mrOrePitch *= 0.95f;
	}
	public void StartGame ()
	{
		mSource.pitch = 1;
		mSource.PlayOneShot (mGameStart);
	}
	public void AddPower ()
	{
		if (mrPowerDebounce < 0.15f) 
		{
			mSource.pitch = 0.5f;
			mSource.PlayOneShot (mPowerAdd, 1.0f);
		}
		mrPowerDebounce = 0.3f;
	}
	public void RemovePower ()
	{
		if (mrPowerDebounce < 0.15f) 
		{
			mSource.pitch = 0.5f;
			mSource.PlayOneShot (mPowerRemove, 1.0f);
		}
		mrPowerDebounce = 0.3f;
	}
	public void PlayerOrePing ()
	{
		mSource.pitch = 1;
		mSource.PlayOneShot (mOrePing, 1.0f);
	}
	public void PlayerOreFound ()
	{
		mSource.pitch = 1.0f - mrOrePitch;
			mrOrePitch += 0.01f;
		mSource.PlayOneShot (mOreFound, 0.25f);
	}
	public void OrePickup ()
	{
		mSource.pitch = Random.Range(0.85f, 1.15f);
		mSource.PlayOneShot (mOrePickup, 0.2f);
	}
	public void BlockPickup ()
	{
		mSource.pitch = Random.Range(0.85f, 1.15f);
		mSource.PlayOneShot (mBlockPickup, 0.2f);
	}
	public void BFLFire (Vector3 lPos)
	{
		mSource.pitch = 1;
		// This moves the shared source, and it stays at this position for every later sound.
		mSource.transform.position = lPos;
		mSource.PlayOneShot (mBFL_Fire, 1.0f);
	}
	public void PaintGunDraw ()
	{
		mSource.pitch = Random.Range(0.25f, 1.25f);
		mSource.PlayOneShot (mPaintSplash, 0.5f);
	}
	public void HUDClick ()
	{
		mSource.pitch = Random.Range(0.95f, 1.05f);
		mSource.PlayOneShot (mHudClick);
	}
	public void HUDIn ()
	{
		mSource.pitch = Random.Range(0.95f, 1.05f);
		mSource.PlayOneShot (mHudIn);
	}
	public void HUDOut ()
	{
		mSource.pitch = Random.Range(0.95f, 1.05f);
		mSource.PlayOneShot (mHudOut);
	}
	public void Build ()
	{
		mSource.PlayOneShot (mBuildSFX);
	}
	public void Delete ()
	{
		mSource.pitch = Random.Range(0.9f, 1.1f);
		mSource.PlayOneShot (mDeleteSFX);
	}
	public void Pick ()
	{
		mSource.pitch = Random.Range(0.9f, 1.1f);
		mSource.PlayOneShot (mPickSFX);
		// Layers the same clip three times at a single pitch.
		mSource.PlayOneShot (mPickSFX);
		mSource.PlayOneShot (mPickSFX);
	}
	public void Toggle ()
	{
		mSource.pitch = Random.Range(0.9f, 1.1f);
		mSource.PlayOneShot (mToggleSFX);
		mSource.PlayOneShot (mToggleSFX);
		mSource.PlayOneShot (mToggleSFX);
	}
	public void CreativeBuild ()
	{
		mSource.pitch = 1.0f;
		mSource.PlayOneShot (mCreativeBuild);
	}
	public void CreativeDelete  ()
	{
		mSource.pitch = 1.0f;
		mSource.PlayOneShot (mCreativeDelete);
	}
	public void PasteConfirm ()
	{
		mSource.pitch = 1.0f;
		mSource.PlayOneShot (mPasteConfirm);
	}
}
