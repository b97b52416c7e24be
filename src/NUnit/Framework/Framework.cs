/*
 * Hook for handling expected exceptions, modes for matching messages, a null marker, and a
 * parameterless test delegate.
 */
using System;

namespace NUnit.Framework
{
	public interface IExpectException
	{
		void HandleException(Exception ex);
	}

	public enum MessageMatch
	{
		Exact,
		Contains,
		Regex,
		StartsWith
	}

	public enum SpecialValue
	{
		Null
	}

	public delegate void TestDelegate();
}
