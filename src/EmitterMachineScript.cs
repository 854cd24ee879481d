using UnityEngine;

/// <summary>
/// This component has no behaviour; it only exists to be attached to objects.
/// </summary>
public class EmitterMachineScript : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
	
	}
	
	// Update is called once per frame
	void Update () 
    {
	
	}
}
