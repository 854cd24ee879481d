/*
 * On press-down, clears the local player's workshop content, passing the player frustum, or logs a
 * message when there is no workshop.
 */
using UnityEngine;

public class ClearWorkshopButton : MonoBehaviour
{
    void OnPress(bool isDown)
    {
        if(isDown)
        {
            if(WorldScript.instance.localPlayerInstance.mWorkshop != null)
            {
                WorldScript.instance.localPlayerInstance.mWorkshop.ClearContent(WorldScript.instance.mPlayerFrustrum);
            }else{
                Debug.Log("Can't clear workshop, it's not there!");
            }
        }
    }
}
