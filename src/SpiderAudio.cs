using UnityEngine;
using System;
using System.Collections.Generic;

public class SpiderAudio: MonoBehaviour 
{
	public AudioSource mSource;
	public List<AudioClip> maFootFall;
	



	void Start()
	{

	}

	void Update()
	{

	}

	public void FootFall(Vector3 lPos)
	{
		mSource.transform.position = lPos;
		// Integer Range excludes its maximum, so the index runs from 0 to Count-1; the list needs
		// at least one clip.
		int i = UnityEngine.Random.Range(0, maFootFall.Count);

		mSource.PlayOneShot(maFootFall[i]);

		Debug.DrawLine(lPos,lPos +  new Vector3(0,-5,0), Color.red, 1.0f);
	}


}
