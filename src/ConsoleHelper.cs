/*
 * Filter returns the input strings in order, without null or empty entries, such as the tokens
 * String.Split yields for a double space.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class ConsoleHelper
{
	public static string[] Filter (string[] input) {
		List<string> result = new List<string>();
		for (int i = 0; i < input.Length; i++) {
			if (!string.IsNullOrEmpty(input[i])) {
				result.Add(input[i]);
			}
		}

		return result.ToArray();
	}
}
