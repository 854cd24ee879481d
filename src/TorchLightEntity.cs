/*
 * In survival mode sets the attached light to intensity 2 with an orange tint; otherwise destroys
 * only this component, leaving the light unchanged.
 */
using UnityEngine;

public class TorchLightEntity : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {
        if (WorldScript.meGameMode == eGameMode.eSurvival)
        {
            var torchLight = gameObject.light;
            torchLight.intensity = 2;
            torchLight.color = new Color(1, 0.5f, 0.1f, 1);
        }
        else
            Destroy(this);
    }

    void xUpdate()
    {
    }
}
