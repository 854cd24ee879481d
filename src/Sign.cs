/*
 * Sign entity that holds a text string, saves and loads it, and shows it on the model's TextMesh.
 * SetText and Read both set a dirty flag. UnityUpdate then copies the text to the TextMesh once
 * the spawned game object exists, and clears the flag only when that copy succeeds. SetTextConsole
 * is the console entry point: it applies typed text to the sign the local player has selected.
 */
using UnityEngine;
using System.IO;


public class Sign : SegmentEntity
{
	public string mText;
    bool stringDirty;
	
    public Sign(Segment segment, long x, long y, long z, byte flags)
        : base(eSegmentEntity.Sign, x, y, z, Vector3.zero, segment)
	{
        mbNeedsUnityUpdate = true;
		mWrapper = SpawnableObjectManagerScript.instance.SpawnObject(segment, eGameObjectWrapperType.StaticModel, SpawnableObjectEnum.Sign, x, y, z, flags);
	}

    public void SetText(string newText)
    {
        mText = newText;
        stringDirty = true;
        // Requests a save from the owning segment, so the sign must still belong to one.
        MarkDirty();
    }

    public override void UnityUpdate()
    {
        if (stringDirty)
        {
            // If the game object is not ready yet, the flag stays set and the copy is tried again
            // on a later frame.
            if (mWrapper != null && mWrapper.mbHasGameObject)
            {
                GameObject go = mWrapper.mGameObjectList[0];
                TextMesh text = (TextMesh)go.GetComponentInChildren(typeof(TextMesh));
                text.text = mText;
                text.richText = true;
                stringDirty = false;
            }
        }
    }

	public override bool ShouldSave()
	{
		// A null text means nothing is written. The console path turns empty text into null, so
		// clearing a sign stops it being saved.
		return mText != null;
	}
	
	public override void Write (BinaryWriter writer)
	{
		// BinaryWriter.Write(string) throws on null, and ShouldSave returning false is what keeps
		// a null text away from this call.
		writer.Write(mText);
	}
	
	public override void Read (BinaryReader reader, int entityVersion)
	{
        mText = reader.ReadString();
        stringDirty = true;
	}


    public static void SetTextConsole(string newText)
    {
        newText = newText.Trim();
        // A typed backslash-n becomes a real line break, so "A\nB" shows as two lines.
        newText = newText.Replace("\\n", "\n");

        if (!WorldScript.instance.mbPlayerSpawned)
            return;

        LocalPlayerScript player = WorldScript.instance.localPlayerInstance;
        Sign sign = player.mPlayerBlockPicker.selectedEntity as Sign;
        if (sign == null)
        {
            Console.Log("You must have a sign selected");
            return;
        }
        Console.Log("Setting sign text to [" + newText + "]");

        if (string.IsNullOrEmpty(newText))
            newText = null;

        sign.SetText(newText);
    }
}
