/*
 * Drives one row of the server browser: it reads its slot number from the parent's name, fills
 * labels from a ServerBrowserEntry and reports clicks to the panel by that number.
 */
using UnityEngine;

public class ServerBrowserPanelEntryScript : MonoBehaviour
{
	public GameObject Highlight;
	public UILabel NameLabel;
	public UILabel ModeLabel;
	public UILabel DedicatedLabel;
	public UILabel PlayersLabel;
	public UILabel PingLabel;

	public UISprite PingGreen;
	public UISprite PingYellow;
	public UISprite PingOrange;
	public UISprite PingRed;

	public UISprite Secure;

	public static string StartString = "Server Slot#";

	public int ID;

	void Awake()
	{

		string sNumber = transform.parent.gameObject.name.Substring(StartString.Length);
		// Slot numbers in names start at 1, while IDs start at 0; for example, parent "Server
		// Slot#3" gives ID 2, which the panel adds to the page offset.
		ID = int.Parse(sNumber)-1;
	}

	// Use this for initialization
	void Start()
	{
		Secure.gameObject.SetActive(false);
	}

	// Update is called once per frame
	void Update()
	{

	}

	public void UpdateContent(ServerBrowserEntry entry)
	{
		Show(true);

		NameLabel.text = entry.mName;
		ModeLabel.text = entry.mMap;
		PlayersLabel.text = string.Format("{0}/{1}", entry.mnPlayers, entry.mnMaxPlayers);

		if (entry.mbSecure)
		{
			Secure.gameObject.SetActive(true);
		}
		else
		{
			Secure.gameObject.SetActive(false);
		}
	}

	void OnClick()
	{
		transform.parent.parent.SendMessage("EntryClicked", ID);
	}

	public void SetHighlight(bool highlight)
	{
		Highlight.SetActive(highlight);
		// The secure icon follows the highlight, replacing what UpdateContent set from mbSecure.
		Secure.gameObject.SetActive(highlight);
	}

	public void Show(bool show)
	{
		transform.parent.gameObject.SetActive(show);
	}
}
