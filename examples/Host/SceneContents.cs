// The contents of each scene (see Scenes.cs for the form of a line).
static partial class Scenes
{
	static Scenes()
	{
		contents["Boot"] = new[]
		{
			"BootStrap: BootStrap Steamworks",
		};

		contents["MainMenu"] = new[]
		{
			"Main Camera [MainCamera]: Camera MainMenuCamScript(WorldSelectPanel=World_Select_Panel, ServerBrowserPanel=Server_Browser_Panel, NetworkCloseButton=Network_Close_Button)",
			"  Network_Close_Button: UISprite NetworkPanelCloseButtonScript",
			"Single_Player: ClickableMenuObjectScript(clickName=\"Single_Player\")",
			"Multi_Player: ClickableMenuObjectScript(clickName=\"Multi_Player\")",
			"Quit_Button: UISprite QuitGameButton",
			"World_Select_Panel: UIPanel WorldSelectPanelScript(World_Name_Label=World_Name_Label, CreateButton=Create_World_Button, EnterButton=Enter_World_Button, " +
				"Survival_Creative_Label=Survival_Creative_Label, Survival_Toggle_Label=Survival_Toggle_Label, GameModeLeftArrow=World_Mode_Left_Arrow, GameModeRightArrow=World_Mode_Right_Arrow)",
			"  World_Name_Label: UILabel",
			"  Survival_Creative_Label: UILabel",
			"  Survival_Toggle_Label: UILabel",
			"  Create_World_Button: UISprite ClickableMenuObjectScript(clickName=\"Create_World_Button\")",
			"  Enter_World_Button: UISprite ClickableMenuObjectScript(clickName=\"Enter_World_Button\")",
			"  World_Mode_Left_Arrow: UISprite ClickableMenuObjectScript(clickName=\"World_Mode_Left_Arrow\")",
			"  World_Mode_Right_Arrow: UISprite ClickableMenuObjectScript(clickName=\"World_Mode_Right_Arrow\")",
			"  Previous_World_Arrow: UISprite ClickableMenuObjectScript(clickName=\"Previous_World_Arrow\")",
			"  Next_World_Arrow: UISprite ClickableMenuObjectScript(clickName=\"Next_World_Arrow\")",
			"  World_Back_Button: UISprite ClickableMenuObjectScript(clickName=\"World_Back_Button\")",
			"Server_Browser_Panel: UIPanel ServerBrowserPanelScript(entries=[Entry{1-15}], previousPageSprite=Browse_Server_Page_Left_Arrow, " +
				"nextPageSprite=Browse_Server_Page_Right_Arrow, pageLabel=Page_Label, internetButton=Internet_On_Button, LANButton=LAN_On_Button, " +
				"friendsButton=Friends_On_Button, historyButton=History_On_Button, accessTypeLabel=Access_Type_Label, gameModeLabel=Game_Mode_Label, " +
				"serverTypeLabel=Server_Type_Label, serverInfoLabel=Server_Info_Label)",
			"  Labels",
			"    Page_Label: UILabel",
			"    Access_Type_Label: UILabel",
			"    Game_Mode_Label: UILabel",
			"    Server_Type_Label: UILabel",
			"    Server_Info_Label: UILabel",
			"  Buttons",
			"    Browse_Server_Join_Button: UISprite ServerBrowserPanelButtonScript",
			"    Browse_Server_Refresh_Button: UISprite ServerBrowserPanelButtonScript",
			"    Browse_Server_Back_Button: UISprite ServerBrowserPanelButtonScript",
			"    Internet_On_Button: UISprite ServerBrowserPanelButtonScript",
			"    LAN_On_Button: UISprite ServerBrowserPanelButtonScript",
			"    Friends_On_Button: UISprite ServerBrowserPanelButtonScript",
			"    History_On_Button: UISprite ServerBrowserPanelButtonScript",
			"    Game_Mode_Left_Arrow: UISprite ServerBrowserPanelButtonScript",
			"    Game_Mode_Right_Arrow: UISprite ServerBrowserPanelButtonScript",
			"    Access_Type_Left_Arrow: UISprite ServerBrowserPanelButtonScript",
			"    Access_Type_Right_Arrow: UISprite ServerBrowserPanelButtonScript",
			"    Browse_Server_Page_Left_Arrow: UISprite ServerBrowserPanelButtonScript",
			"    Browse_Server_Page_Right_Arrow: UISprite ServerBrowserPanelButtonScript",
			"  Server Slot#{1-15}",
			"    Entry{1-15}: UISprite ServerBrowserPanelEntryScript(Highlight=Entry{1-15}_Highlight, NameLabel=Entry{1-15}_Name, ModeLabel=Entry{1-15}_Mode, " +
				"DedicatedLabel=Entry{1-15}_Dedicated, PlayersLabel=Entry{1-15}_Players, PingLabel=Entry{1-15}_Ping, PingGreen=Entry{1-15}_PingGreen, " +
				"PingYellow=Entry{1-15}_PingYellow, PingOrange=Entry{1-15}_PingOrange, PingRed=Entry{1-15}_PingRed, Secure=Entry{1-15}_Secure)",
			"      Entry{1-15}_Highlight: UISprite",
			"      Entry{1-15}_Name: UILabel",
			"      Entry{1-15}_Mode: UILabel",
			"      Entry{1-15}_Dedicated: UILabel",
			"      Entry{1-15}_Players: UILabel",
			"      Entry{1-15}_Ping: UILabel",
			"      Entry{1-15}_PingGreen: UISprite",
			"      Entry{1-15}_PingYellow: UISprite",
			"      Entry{1-15}_PingOrange: UISprite",
			"      Entry{1-15}_PingRed: UISprite",
			"      Entry{1-15}_Secure: UISprite",
		};
	}
}
