/*
 * Moves its object in a straight line from where it starts toward mTarget once mbActive is set,
 * with speed growing by one unit per second every second. The object is destroyed after it passes
 * the target by five units, and its light casts hard shadows only at quality level 5.
 */
using UnityEngine;

public class SeekerScript : MonoBehaviour {
  Vector3 mPos;
  public Vector3 mTarget;
  Vector3 mVTT;
  float mrLife;
  float mrSpeed=1.0f;

  public bool mbActive=false;
  public bool GravOrbit=false;

  public bool mbHasShadow;
  // Use this for initialization
  void Start () {
    mPos = transform.position;
    mVTT = mTarget - mPos;
    mrLife = mVTT.magnitude;
    mVTT.Normalize();

    mbHasShadow = false;
    gameObject.light.shadows = LightShadows.None;
    if (QualitySettings.GetQualityLevel()==5) {
      mbHasShadow = true;
      gameObject.light.shadows = LightShadows.Hard;
    }
    Debug.Log ("Quality "+QualitySettings.GetQualityLevel()+" means seeker light of "+gameObject.light.shadows);
  }
  
  // Update is called once per frame
  void Update () {
    if (!mbActive) return;

    mrSpeed+=Time.deltaTime;
    // mrLife is the distance left to the target, reduced by exactly what the position moves, since
    // the direction has unit length.
    mrLife-=Time.deltaTime*mrSpeed;
    if (mrLife<-5) {
      Destroy(gameObject);
      return;
    }
    mPos+=mVTT*Time.deltaTime*mrSpeed;
    transform.position = mPos;
  }
}
