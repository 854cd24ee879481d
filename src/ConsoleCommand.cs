using UnityEngine;

/// <summary>
/// A console command: typed as mCommand, it sends mFunctionName to mTarget with the rest of the line.
/// </summary>
public class ConsoleCommand
{
	public string mCommand;
	public string mDescription;
	public CmdParameterType meType;
	public GameObject mTarget;
	public string mFunctionName;

	public ConsoleCommand(string command, string description, CmdParameterType type, GameObject target, string functionName)
	{
		mCommand = command;
		mDescription = description;
		meType = type;
		mTarget = target;
		mFunctionName = functionName;
	}
}
