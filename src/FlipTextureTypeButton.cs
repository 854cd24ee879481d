/*
 * Switches the workshop's Unified behaviour on each press and shows the state on a label:
 * "Unified" when present, "Scaled" when absent. Update looks the label up by name, retrying each
 * frame until it is found, and starts writing the text from the next frame. OnPress adds a new
 * Unified behaviour or removes the existing one, then marks the workshop dirty.
 */
using UnityEngine;

public class FlipTextureTypeButton : MonoBehaviour
{
    private GameObject TargetLabel;
    // Use this for initialization
    void Start ()
    {

    }
	
    void Update ()
    {
        if(TargetLabel==null)
        {
            TargetLabel = GameObject.Find("Detail_Texture_Toggle_Label");
        }else{
            Workshop lWorkshop = WorldScript.instance.localPlayerInstance.mWorkshop;
            if(lWorkshop==null)
            {
                return;
            }
            CustomObjectBehaviour lBehaviour = lWorkshop.GetBehaviour(eCustomObjectBehaviours.Unified);
            if(lBehaviour ==null)
            {
                TargetLabel.GetComponent<UILabel>().text="Scaled";
            }else{
                TargetLabel.GetComponent<UILabel>().text="Unified";
            }
        }
	}
    void OnPress(bool isDown)
    {
        if(isDown)
        {
            Workshop lWorkshop = WorldScript.instance.localPlayerInstance.mWorkshop;
            if(lWorkshop==null)
            {
                return;
            }
            CustomObjectBehaviour lBehaviour = lWorkshop.GetBehaviour(eCustomObjectBehaviours.Unified);
            if(lBehaviour==null)
            {
            	CustomObjectBehaviour lNewBehaviour = new CustomObjectBehaviour();
				lNewBehaviour.mBehaviour = eCustomObjectBehaviours.Unified;
				lWorkshop.AddBehaviour(lNewBehaviour);

            }else{

            	lWorkshop.RemoveBehaviour(eCustomObjectBehaviours.Unified);
            }
            // The workshop is marked dirty after either branch, so both adding and removing are
            // recorded.
            lWorkshop.MarkDirty();
        }
    }
}
