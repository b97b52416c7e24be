/*
 * NUnit extension points. Each pairs a can-handle check with a build or data method, for
 * parameters, suites and test cases.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace NUnit.Framework.Extensibility
{
	public interface IParameterDataProvider
	{
		bool HasDataFor(ParameterInfo parameter);
		IEnumerable GetDataFor(ParameterInfo parameter);
	}

	public interface ISuiteBuilder
	{
		bool CanBuildFrom(Type type);
		NUnit.Framework.Internal.Test BuildFrom(Type type);
	}

	public interface ITestCaseBuilder
	{
		bool CanBuildFrom(MethodInfo method);
		NUnit.Framework.Internal.Test BuildFrom(MethodInfo method);
	}

	/// <summary>
	/// Adds overloads that take the enclosing suite along with the method.
	/// </summary>
	public interface ITestCaseBuilder2 : ITestCaseBuilder
	{
		bool CanBuildFrom(MethodInfo method, NUnit.Framework.Internal.Test suite);
		NUnit.Framework.Internal.Test BuildFrom(MethodInfo method, NUnit.Framework.Internal.Test suite);
	}

	public interface ITestCaseProvider
	{
		/// <summary>
		/// A yes/no check paired with a getter, the same pattern the builders use.
		/// </summary>
		bool HasTestCasesFor(MethodInfo method);
		IEnumerable<NUnit.Framework.Api.ITestCaseData> GetTestCasesFor(MethodInfo method);
	}
}
