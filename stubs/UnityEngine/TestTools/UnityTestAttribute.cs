// Stand-in for the Unity Test Framework's [UnityTest] (UnityEngine.TestTools.UnityTestAttribute), built on NUnit 3.
// A [UnityTest] method returns IEnumerator; its test runs the fixture's SetUp, then drives the enumerator as a
// coroutine through EngineLoop.RunUntilDone (one frame per `yield return null`, other yield instructions honoured
// by the engine's loop), then TearDown. As in Unity, an error, exception or assert message logged from SetUp to
// TearDown fails the test with that message; what the scene's objects log while the test fixture destroys the scene
// after the test (RunAfterTest) does not: the game's tests end with objects in the middle of their work (an inserter
// or a crane holding an item), whose last messages drop that item on a world that is already cleared. A [Timeout(ms)]
// on a UnityTest (the game's tests' TimeoutAttribute, or NUnit's) bounds the wall-clock time of its run (SetUp and
// the enumerator), checked before each step of the enumerator and its nested enumerators, on the test's own thread
// (NUnit's own timeout, which would move the test to another thread, is switched off for it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using NUnit.Framework;
using NUnit.Framework.Interfaces;
using NUnit.Framework.Internal;
using NUnit.Framework.Internal.Builders;
using NUnit.Framework.Internal.Commands;

namespace UnityEngine.TestTools
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public class UnityTestAttribute : NUnitAttribute, ISimpleTestBuilder, IImplyFixture, IWrapTestMethod, IWrapSetUpTearDown
    {
        private static readonly NUnitTestCaseBuilder Builder = new NUnitTestCaseBuilder();

        TestMethod ISimpleTestBuilder.BuildFrom(IMethodInfo method, Test suite)
        {
            if (method.ReturnType.Type != typeof(IEnumerator))
            {
                TestMethod invalid = Builder.BuildTestMethod(method, suite, null);
                invalid.RunState = RunState.NotRunnable;
                invalid.Properties.Set(PropertyNames.SkipReason, "A [UnityTest] method must return IEnumerator");
                return invalid;
            }

            // An expected result makes NUnit accept a method that returns a value; the enumerator is never compared to it.
            TestMethod test = Builder.BuildTestMethod(method, suite, new TestCaseParameters { ExpectedResult = null });
            test.Name = method.Name;
            test.FullName = (suite?.FullName ?? method.TypeInfo.FullName) + "." + method.Name;
            test.Properties.Set(PropertyNames.Timeout, 0);
            return test;
        }

        // NUnit asks twice: first to wrap the test method's own command, then to wrap SetUp, the test and TearDown.
        TestCommand ICommandWrapper.Wrap(TestCommand command) =>
            command is TestMethodCommand
                ? new EnumeratorCommand((TestMethod)command.Test)
                : new LogCheckCommand(command);

        /// <summary>
        /// Runs the clean-up that destroys the test's scene after the test and its own TearDown: what is logged
        /// meanwhile (the objects' OnDisable and OnDestroy) does not fail the test.
        /// </summary>
        internal static void RunAfterTest(Action cleanUp)
        {
            Run run = Run.Current;
            if (run != null)
                Application.logMessageReceived -= run.OnLog;
            try
            {
                cleanUp();
            }
            finally
            {
                if (run != null)
                    Application.logMessageReceived += run.OnLog;
            }
        }

        /// <summary>The state of the UnityTest being run: the unexpected messages logged so far and its deadline.</summary>
        private sealed class Run
        {
            internal static Run Current;

            private readonly Stopwatch clock = Stopwatch.StartNew();
            private readonly int timeoutMs;
            private readonly List<string> unexpectedLogs = new List<string>();

            internal Run(int timeoutMs) => this.timeoutMs = timeoutMs;

            internal void OnLog(string condition, string stackTrace, LogType type)
            {
                if (type != LogType.Error && type != LogType.Exception && type != LogType.Assert)
                    return;
                lock (unexpectedLogs)
                    unexpectedLogs.Add("[" + type + "] " + condition);
            }

            internal string LogFailure()
            {
                lock (unexpectedLogs)
                {
                    if (unexpectedLogs.Count == 0)
                        return null;
                    string more = unexpectedLogs.Count > 1 ? " (and " + (unexpectedLogs.Count - 1) + " more)" : "";
                    return "Unhandled log message: '" + unexpectedLogs[0] + "'" + more;
                }
            }

            /// <summary>Fails the test if something unexpected was logged or its time is up.</summary>
            internal void Check()
            {
                string failure = LogFailure();
                if (failure == null && timeoutMs > 0 && clock.ElapsedMilliseconds > timeoutMs)
                    failure = "Test exceeded Timeout value of " + timeoutMs + "ms";
                if (failure != null)
                    throw new AssertionException(failure);
            }
        }

        /// <summary>Listens to the log from before SetUp to after TearDown.</summary>
        private sealed class LogCheckCommand : DelegatingTestCommand
        {
            internal LogCheckCommand(TestCommand innerCommand) : base(innerCommand)
            {
            }

            public override TestResult Execute(TestExecutionContext context)
            {
                int timeout = TimeoutAttribute.Of(Test);
                var run = new Run(timeout > 0 ? timeout : context.TestCaseTimeout);
                Run.Current = run;
                Application.logMessageReceived += run.OnLog;
                try
                {
                    context.CurrentResult = innerCommand.Execute(context);
                }
                catch (Exception ex)
                {
                    context.CurrentResult.RecordException(ex);
                }
                finally
                {
                    Application.logMessageReceived -= run.OnLog;
                    Run.Current = null;
                }

                string failure = run.LogFailure();
                if (failure != null && context.CurrentResult.ResultState.Status == TestStatus.Passed)
                    context.CurrentResult.SetResult(ResultState.Failure, failure);
                return context.CurrentResult;
            }
        }

        /// <summary>Calls the test method and drives the enumerator it returns through the engine's frame loop.</summary>
        private sealed class EnumeratorCommand : TestCommand
        {
            private readonly TestMethod testMethod;

            internal EnumeratorCommand(TestMethod testMethod) : base(testMethod) => this.testMethod = testMethod;

            public override TestResult Execute(TestExecutionContext context)
            {
                TestResult result = context.CurrentResult;
                Run run = Run.Current;
                try
                {
                    run?.Check();
                    var routine = (IEnumerator)testMethod.Method.Invoke(context.TestObject, testMethod.Arguments);
                    if (routine != null)
                        EngineLoop.RunUntilDone(run != null ? new Watched(routine, run) : routine);
                    run?.Check();
                    result.SetResult(ResultState.Success);
                    if (result.AssertionResults.Count > 0)
                        result.RecordTestCompletion();
                }
                catch (Exception ex)
                {
                    result.RecordException(ex);
                }
                return result;
            }
        }

        /// <summary>Passes an enumerator's steps on to the engine, checking the run before each step; nested enumerators are watched too.</summary>
        private sealed class Watched : IEnumerator
        {
            private readonly IEnumerator routine;
            private readonly Run run;

            internal Watched(IEnumerator routine, Run run)
            {
                this.routine = routine;
                this.run = run;
            }

            public object Current { get; private set; }

            public bool MoveNext()
            {
                run.Check();
                if (!routine.MoveNext())
                    return false;
                object step = routine.Current;
                Current = step is IEnumerator nested && !(step is CustomYieldInstruction) ? new Watched(nested, run) : step;
                return true;
            }

            public void Reset() => routine.Reset();
        }
    }
}
