/*
 * Builds a 29-row checklist of eCustomObjectBehaviours values under this panel and keeps a 3D
 * preview of the workshop block on screen. On the first Update, Configure finds three template
 * objects by name, hides them, and clones each one per enum index 0 to 28 into checkbox, label and
 * highlight rows. Each highlight becomes its checkbox's check sprite. Every later Update re-places
 * the rows and, while the player has a workshop, gives the preview object a mesh and material
 * scaled by the panel's alpha.
 */
using UnityEngine;

public class BehaviourPanel : MonoBehaviour
{
    /// <summary>
    /// Stays false until Configure has run; Update does no layout on the frame that configures.
    /// </summary>
    private bool mbConfigured = false;
    private GameObject[] maCheckBoxes;
    private GameObject[] maLabels;
    private GameObject[] maHighlights;
    private GameObject MeshPreview;

    void Configure()
    {
        GameObject CheckBoxBase = GameObject.Find("Behaviour_Filter_Checkbox");
        if(CheckBoxBase==null) Debug.LogError("Unable to find Behaviour_Filter_Checkbox; was this disabled?");
        GameObject LabelBase = GameObject.Find("Behaviour_Filter_Label");
        if(LabelBase==null) Debug.LogError("Unable to find Behaviour_Filter_Label; was this disabled?");
        GameObject HighlightBase = GameObject.Find("Behaviour_Filter_Highlight");
        if(HighlightBase==null) Debug.LogError("Unable to find Behaviour_Filter_Highlight; was this disabled?");
        MeshPreview = GameObject.Find("Behaviour Detail Block Preview Mesh");
        if(MeshPreview==null) Debug.LogError("Unable to find Behaviour Detail Block Preview Mesh; was this disabled?");
        // The templates are hidden so only the clones show. Clones of an inactive object start
        // inactive, so each one is activated after setup.
        HighlightBase.SetActive(false);
        LabelBase.SetActive(false);
        CheckBoxBase.SetActive(false);

        // The three arrays are parallel: index i in each one belongs to the same behaviour row.
        maCheckBoxes = new GameObject[29];
        maLabels = new GameObject[29];
        maHighlights = new GameObject[29];
        for(int i=0;i<29;i++)
        {
            maCheckBoxes[i] = GameObject.Instantiate(CheckBoxBase) as GameObject;
            // The name is set before SetActive(true). Activation runs OnEnable on the clone's
            // components, so any handler that reads the name sees the enum name and not the
            // "(Clone)" name Instantiate gives.
            maCheckBoxes[i].name = ((eCustomObjectBehaviours)i).ToString();
            maCheckBoxes[i].SetActive(true);
            // The rows are parented to this panel, so the localPosition values set in Update are
            // relative to it.
            maCheckBoxes[i].transform.parent=gameObject.transform;

            maLabels[i] = GameObject.Instantiate(LabelBase) as GameObject;
            maLabels[i].SetActive(true);
            maLabels[i].transform.parent=gameObject.transform;
            maLabels[i].GetComponent<UILabel>().text=((eCustomObjectBehaviours)i).ToString();
            maLabels[i].name = "Behaviour_Filter_Label_"+((eCustomObjectBehaviours)i).ToString();

            maHighlights[i] = GameObject.Instantiate(HighlightBase) as GameObject;
            maHighlights[i].SetActive(true);
            maHighlights[i].transform.parent=gameObject.transform;
            maHighlights[i].name="Behaviour_Filter_Highlight"+i;

            maCheckBoxes[i].GetComponent<UICheckbox>().checkSprite=maHighlights[i].GetComponent<UISprite>();
        }
        mbConfigured=true;
    }

    void Start ()
    {
	
	}
	
	// Update is called once per frame
    void Update ()
    {
        if(!mbConfigured) 
        { 
            Configure(); 
            return;
        }
        // Rows sit 26 units apart going down; for example row 2 is at y = 239.5 - 2*26 = 187.5.
        float fDisplacement = 26f;
        for(int i=0;i<29;i++)
        {
            maCheckBoxes[i].transform.localPosition = new Vector3(281.04f,239.5f-(i*fDisplacement),0);
            maCheckBoxes[i].transform.localScale    = new Vector3(30f,28f,1);

            maLabels[i].transform.localPosition     = new Vector3(418.3f,239.5f-(i*fDisplacement),0);
            maLabels[i].transform.localScale    = new Vector3(40,40,1);

            maHighlights[i].transform.localPosition = new Vector3(281.3f,239.8f-(i*fDisplacement),0);
            maHighlights[i].transform.localScale    = new Vector3(18,18,1);
        }
        if(WorldScript.instance.localPlayerInstance.mWorkshop!=null)
        {
			// Each pass replaces the preview's mesh and material, so when the loop ends the
			// highest index is what is shown.
			for(int i=0;i<WorldScript.instance.localPlayerInstance.workshopPreviewMeshes.Length;i++)
            {	
                if(WorldScript.instance.localPlayerInstance.workshopPreviewMeshes==null) continue;

                Mesh mesh = WorldScript.instance.localPlayerInstance.workshopPreviewMeshes[i];
                Material mat = WorldScript.instance.localPlayerInstance.workshopPreviewMaterials[i];
                MeshPreview.GetComponent<MeshFilter>().mesh = mesh;
                MeshPreview.GetComponent<MeshRenderer>().material = mat;
                
                // The preview scale follows the panel's fade; an alpha of 0.5 gives a scale of 50
                // on each axis.
                float fAlpha = gameObject.GetComponent<UIPanel>().alpha;
                MeshPreview.transform.localScale = new Vector3(fAlpha*100,fAlpha*100,fAlpha*100);
            }
        }
	}
}
