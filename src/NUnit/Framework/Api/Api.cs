/*
 * NUnit runner contracts for building or loading a suite from an assembly and running it with a
 * filter and a listener, plus run-state, output-type and status enums.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace NUnit.Framework.Api
{
	public interface IApplyToTest
	{
		void ApplyToTest(ITest test);
	}

	public interface IParameterDataSource
	{
		IEnumerable GetData(ParameterInfo parameter);
	}

	public interface ITestAssemblyBuilder
	{
		NUnit.Framework.Internal.TestSuite Build(Assembly assembly, IDictionary options);
		NUnit.Framework.Internal.TestSuite Build(string assemblyName, IDictionary options);
	}

	public interface ITestAssemblyRunner
	{
		/// <summary>
		/// Exposes the test that the Load overloads set up. Each overload reports success as a
		/// bool.
		/// </summary>
		ITest LoadedTest { get; }
		bool Load(string assemblyName, IDictionary settings);
		bool Load(Assembly assembly, IDictionary settings);
		ITestResult Run(ITestListener listener, ITestFilter filter);
	}

	public interface ITestCaseSource
	{
		IEnumerable<ITestCaseData> GetTestCasesFor(MethodInfo method);
	}

	/// <summary>
	/// Decides, one test at a time, whether that test passes the filter.
	/// </summary>
	public interface ITestFilter
	{
		bool Pass(ITest test);
	}

	/// <summary>
	/// Receives a start notice, a finish notice and output as tests run.
	/// </summary>
	public interface ITestListener
	{
		void TestStarted(ITest test);
		void TestFinished(ITestResult result);
		void TestOutput(TestOutput testOutput);
	}

	public enum RunState
	{
		NotRunnable,
		Runnable,
		Explicit,
		Skipped,
		Ignored
	}

	public enum TestOutputType
	{
		Out,
		Error,
		Trace,
		Log
	}

	public enum TestStatus
	{
		Inconclusive,
		Skipped,
		Passed,
		Failed
	}
}
