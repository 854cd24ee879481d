using UnityEngine;

public class WorkshopPanel : MonoBehaviour
{
    UILabel Block_ID_Label;
    UILabel Block_Name_Label;
    UILabel Block_Vertex_Label;
    UILabel Block_Polygon_Label;
    UILabel Workshop_Size_Label;

    bool mbDetailsShown = false;
    bool mbBehavioursShown = false;

    float mrDetailRestX = 0f;
    float mrBehaviourRestX = 0f;

    /// <summary>
    /// Set in Start; if several panels start, the last one to start is kept.
    /// </summary>
    public static WorkshopPanel instance;
    UISprite Workshop_Warning_Indicator;
    bool mbInWorkshop;

    /// <summary>
    /// Counts every frame, even frames that return early, and times the warning blink.
    /// </summary>
    int mnUpdates;

    // Use this for initialization
    void Start()
    {
        instance = this;

        // GameObject.Find returns null when no active object has this name, so GetComponent would
        // then throw and stop the rest of Start.
        Block_ID_Label = GameObject.Find("Block_ID_Label").GetComponent<UILabel>();
        Block_Name_Label = GameObject.Find("Block_Name_Label").GetComponent<UILabel>();
        Block_Vertex_Label = GameObject.Find("Block_Vertex_Label").GetComponent<UILabel>();
        Block_Polygon_Label = GameObject.Find("Block_Polygon_Label").GetComponent<UILabel>();        
        Workshop_Size_Label = GameObject.Find("Workshop_Size_Label").GetComponent<UILabel>();
        Workshop_Warning_Indicator = GameObject.Find("Workshop_Warning_Indicator").GetComponent<UISprite>();

        mbDetailsShown = false;
        mbBehavioursShown = false;
    }

    // Update is called once per frame
    void Update()
    {
        mnUpdates++;

        // Nothing updates until the world and its local player exist, so the labels keep their
        // previous text.
        if (WorldScript.instance == null)
            return;
        if (WorldScript.instance.localPlayerInstance == null)
            return;

        if (WorldScript.instance.localPlayerInstance.mWorkshop != null)
        {
            mbInWorkshop = true;
            //Show all the UI!
            Block_Name_Label.text = WorldScript.instance.localPlayerInstance.mWorkshop.mName;
            // A slot ID of 0 leaves the ID label with whatever text it already had.
            if (WorldScript.instance.localPlayerInstance.mWorkshop.mSlotID != 0)
            {
                // Shows the slot ID minus 32512, so slot 32513 displays as 1.
                Block_ID_Label.text = (WorldScript.instance.localPlayerInstance.mWorkshop.mSlotID - 32512).ToString();
            }

            Workshop_Size_Label.text = WorldScript.instance.localPlayerInstance.mWorkshop.mnDim + "X";

            int vert = 0;
            int tri = 0;
            // When the mesh array is null, the loop still runs once, so the labels get the
            // "Missing Mesh" text.
            for (int n = 0; n < (WorldScript.instance.localPlayerInstance.workshopPreviewMeshes == null ? 1 : WorldScript.instance.localPlayerInstance.workshopPreviewMeshes.Length); n++)
            {
                if (WorldScript.instance.localPlayerInstance.workshopPreviewMeshes == null)
                {
                    Block_Vertex_Label.text = "Missing Mesh";
                    Block_Polygon_Label.text = "Missing Mesh";
                  
                    continue;
                }

                Mesh item = WorldScript.instance.localPlayerInstance.workshopPreviewMeshes[n];

                if (item == null)
                {
                    Block_Vertex_Label.text = "Missing Mesh";
                    Block_Polygon_Label.text = "Missing Mesh";
                  
                    continue;
                }
                vert += item.vertexCount;
                // A mesh with null triangles resets the running total to 0. Meshes after it add to
                // the total again, so the label shows only their indices.
                if (item.triangles == null)
                {
                    tri = 0;
                    Block_Polygon_Label.text = "NULL TRIANGLES!";
                }
                else
                    tri += item.triangles.Length;
            }

            // Zero totals leave whatever text the loop wrote, such as "Missing Mesh".
            if (tri != 0)
                Block_Polygon_Label.text = tri.ToString();
            if (vert != 0)
                Block_Vertex_Label.text = vert.ToString();

            // The fill is the index total over 1024, so 512 indices gives 0.5.
            Workshop_Warning_Indicator.fillAmount = tri / 1024f;
            // At full fill, the sprite is emptied for the first 15 of every 30 frames, which makes
            // it blink.
            if (Workshop_Warning_Indicator.fillAmount >= 1f && mnUpdates % 30 < 15)
            {
                Workshop_Warning_Indicator.fillAmount = 0;
            }

            if (!UIManager.mbEditingTextField)
            {
                if (Input.GetKeyDown(KeyCode.I))
                {
                    mbDetailsShown = !mbDetailsShown;
                    if (mbDetailsShown)
                        Screen.lockCursor = false;
                    if (mbDetailsShown)
                        Debug.Log("Showing cursor");
                }
                // Locks the cursor again once both panels are hidden.
                if (!mbBehavioursShown && !mbDetailsShown && !Screen.lockCursor)
                {
                    Screen.lockCursor = true;
                    Debug.Log("Behaviours and Details both hidden, locking cursor again");
                }

                if (Input.GetKeyDown(KeyCode.Y))
                {
                    Debug.Log("Start new design");
                    CustomObjectManager.instance.mWorkshopManager.StartNewDesign(WorldScript.instance.localPlayerInstance, WorldScript.instance.localPlayerInstance.mWorkshop);
                }
            }

            // Both permissions are reset to true every frame, and each shown panel then turns them
            // off for that frame.
            UIManager.AllowLooking = true;
            UIManager.AllowBuilding = true;

            if (mbDetailsShown)
            {
                UIManager.instance.WorkshopDetailPanel.SetActive(true);
                UIManager.instance.WorkshopDetailPanel.GetComponent<UIPanel>().alpha += Time.deltaTime;
                // Scaling by 0.9 each frame eases the panel toward the origin, for example 100,
                // then 90, then 81.
                UIManager.instance.WorkshopDetailPanel.transform.localPosition *= .9f;
                UIManager.AllowLooking = false;
                UIManager.AllowBuilding = false;
            }
            else
            {
                UIManager.instance.WorkshopDetailPanel.GetComponent<UIPanel>().alpha -= Time.deltaTime;
                // The hidden panel moves 4 units left each frame with no limit while its alpha
                // fades.
                UIManager.instance.WorkshopDetailPanel.transform.localPosition += (Vector3.left * 4f);
            }

            if (mbBehavioursShown)
            {
                UIManager.instance.WorkshopBehaviourPanel.SetActive(true);
                UIManager.instance.WorkshopBehaviourPanel.GetComponent<UIPanel>().alpha += Time.deltaTime;
                UIManager.instance.WorkshopBehaviourPanel.transform.localPosition *= .9f;
                UIManager.AllowLooking = false;
                UIManager.AllowBuilding = false;
                Screen.lockCursor = false;
            }
            else
            {
                UIManager.instance.WorkshopBehaviourPanel.GetComponent<UIPanel>().alpha -= Time.deltaTime;
                UIManager.instance.WorkshopBehaviourPanel.transform.localPosition += (Vector3.right * 4f);
            }
        }
        else
        {
            // On the first frame outside the workshop, the cursor is locked again if either panel
            // was shown.
            if (mbInWorkshop)
            {
                if (mbBehavioursShown || mbDetailsShown)
                    Screen.lockCursor = true;
                mbInWorkshop = false;
            }

            Block_Name_Label.text = "Not in Workshop";
            Block_ID_Label.text = "?????";
            //Hide all the UI
            UIManager.instance.WorkshopBehaviourPanel.GetComponent<UIPanel>().alpha -= Time.deltaTime;
            UIManager.instance.WorkshopDetailPanel.GetComponent<UIPanel>().alpha -= Time.deltaTime;

            UIManager.instance.WorkshopBehaviourPanel.transform.localPosition += (Vector3.right * 4f);
            UIManager.instance.WorkshopDetailPanel.transform.localPosition += (Vector3.left * 4f);
        }


    }


}
