// Stand-in for the [Timeout(ms)] attribute of Unity's NUnit build, as the game's tests put it on their UnityTests.
// It is declared in the global namespace: the NUnit package here has its own NUnit.Framework.TimeoutAttribute (which
// would move the test to another thread), and a type of the global namespace is found before any imported one, so
// every [Timeout] of the tests means this one, also in the test files that do not import NUnit.Framework.
// On a [UnityTest] (or a fixture of them) it bounds the wall-clock time of each test's run (see UnityTestAttribute);
// on a plain [Test] it is accepted and does nothing more.
using System;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
public sealed class TimeoutAttribute : NUnitAttribute, IApplyToTest
{
    internal const string PropertyName = "UnityTestTimeout";

    private readonly int timeout;

    public TimeoutAttribute(int timeout) => this.timeout = timeout;

    public void ApplyToTest(Test test) => test.Properties.Set(PropertyName, timeout);

    /// <summary>The timeout in milliseconds set on the test or the nearest suite around it, or 0.</summary>
    internal static int Of(ITest test)
    {
        for (; test != null; test = test.Parent)
            if (test.Properties.ContainsKey(PropertyName))
                return (int)test.Properties.Get(PropertyName);
        return 0;
    }
}
