/*
 * Exception type offering empty, message, and message-plus-inner-exception constructors.
 */
using System;

public class AssertException : Exception {
	public AssertException() { }
	public AssertException(string message) : base(message) { }
	public AssertException(string message, Exception inner) : base(message, inner) { }
}
