using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The in-game console. The back-quote key opens and closes its input line; while it is open the
/// typed text goes to the line and gameplay input is ignored. Return runs the line and closes it:
/// the first word names a command given to AddCommand, the rest is its parameter, sent to the
/// command's target with SendMessage.
/// </summary>
public class Console : MonoBehaviour
{
	const int MAX_LINES = 100;

	public static bool IsOpen;

	static readonly List<string> maLines = new List<string>();
	static readonly Dictionary<string, ConsoleCommand> maCommands = new Dictionary<string, ConsoleCommand>(StringComparer.OrdinalIgnoreCase);

	string mInput = string.Empty;

	public static void AddCommand(ConsoleCommand command)
	{
		maCommands[command.mCommand] = command;
	}

	/// <summary>
	/// Prints the line and keeps the last MAX_LINES; worker threads call it too.
	/// </summary>
	public static void Log(string text)
	{
		Debug.Log("Console: " + text);
		lock (maLines)
		{
			maLines.Add(text);
			if (maLines.Count > MAX_LINES)
				maLines.RemoveAt(0);
		}
	}

	void Update()
	{
		if (Input.GetKeyDown(KeyCode.BackQuote))
		{
			IsOpen = !IsOpen;
			mInput = string.Empty;
			if (IsOpen)
				UIManager.EditingTextField();
			else
				UIManager.TextFieldSubmit();
			// The back-quote typed this frame is not part of the line.
			return;
		}
		if (!IsOpen)
			return;

		foreach (char c in Input.inputString)
		{
			if (c == '\b')
			{
				if (mInput.Length > 0)
					mInput = mInput.Substring(0, mInput.Length - 1);
			}
			else if (c == '\n' || c == '\r')
			{
				Submit();
				return;
			}
			else
			{
				mInput += c;
			}
		}
		if (Input.GetKeyDown(KeyCode.Return))
			Submit();
	}

	/// <summary>
	/// Closes the line before the command runs, so its handler sees no text field open.
	/// </summary>
	void Submit()
	{
		string lsLine = mInput.Trim();
		IsOpen = false;
		mInput = string.Empty;
		UIManager.TextFieldSubmit();
		if (lsLine.Length > 0)
			Run(lsLine);
	}

	static void Run(string lsLine)
	{
		Log("> " + lsLine);
		int lnSpace = lsLine.IndexOf(' ');
		string lsName = lnSpace < 0 ? lsLine : lsLine.Substring(0, lnSpace);
		string lsRest = lnSpace < 0 ? string.Empty : lsLine.Substring(lnSpace + 1).Trim();

		ConsoleCommand lCommand;
		if (!maCommands.TryGetValue(lsName, out lCommand))
		{
			Log("Unknown command '" + lsName + "'. Commands: " + string.Join(", ", maCommands.Keys));
			return;
		}
		// Every command takes its parameter as the rest of the line; the handler tells a malformed one.
		lCommand.mTarget.SendMessage(lCommand.mFunctionName, lsRest);
	}
}
