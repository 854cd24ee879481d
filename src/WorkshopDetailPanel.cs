/*
 * Attaches OnEnable and Update handlers to its object; both have empty bodies.
 */
using UnityEngine;

public class WorkshopDetailPanel : MonoBehaviour
{
  void OnEnable()
    {
    }
	void Update()
    {
    }
}
