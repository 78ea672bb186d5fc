/*
 * Small static helpers with no shared state. They cover checking which assemblies are loaded in
 * the current AppDomain by simple name, walking a type's base-class chain with a predicate,
 * reading an environment variable without throwing, and awaiting a task with a timeout.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace UiPath.WebAppDotNetHook
{
    internal static class CSharpTools
    {
        public static bool CurrentDomainContainsAnyAssembly(string[] assemblyNames)
        {
            return Array.Exists(CurrentDomainContainsAssemblies(assemblyNames),
                                (bool entry) => { return entry; });
        }

        /// <summary>
        /// Returns one flag per requested name, matched by exact, case-sensitive simple name with
        /// version ignored. For ["A","B"] with only an assembly named "B" loaded, the result is
        /// [false, true]. An empty name array gives an empty result.
        /// </summary>
        public static bool[] CurrentDomainContainsAssemblies(string[] assemblyNames)
        {
            var ret = new bool[assemblyNames.Length];
            var aChain = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in aChain)
            {
                var aName = a.GetName().Name; // possible task assembly mismatch pitfall
                for (int i = 0; i < assemblyNames.Length; i++)
                {
                    var match = assemblyNames[i];
                    if (aName == match)
                    {
                        ret[i] = true;
                    }
                }

            }
            return ret;
        }

        /// <summary>
        /// Checks initialType, then each base type in turn, and returns true at the first type the
        /// predicate accepts. It returns false once the chain ends at null or after 100 steps.
        /// </summary>
        public static bool TypeOrAncestorsMatch(Type initialType, Func<Type, bool> matchFunc)
        {
            var currType = initialType;
            int iter = 0;
            // protect against recursive inheritance chains, just in case
            const int MAX_ITER = 100;
            while (iter < MAX_ITER && currType != null)
            {
                var matchRes = matchFunc(currType);
                if (matchRes)
                {
                    return matchRes;
                }
                currType = currType.BaseType;
                iter++;
            }
            if (iter >= MAX_ITER)
            {
                WebAppLogger.Error("TypeOrAncestorsMatch hit the MAX_ITER limit");
            }

            return false;
        }

        /// <summary>
        /// Returns "" only if the lookup throws. An unset variable comes back as null from
        /// Environment, so callers may see either value.
        /// </summary>
        public static string GetEnvironmentVariable(string varName)
        {
            try
            {
                return Environment.GetEnvironmentVariable(varName);
            }
            catch
            {
            }
            return "";
        }

        /// <summary>
        /// If the task finishes first, the timer is cancelled and the task is awaited so its
        /// result, exception or cancellation reaches the caller. If the delay finishes first,
        /// TimeoutException is thrown and the task keeps running. With a 10s timeout, a task done
        /// in 2s returns normally, while one needing 12s throws at about 10s.
        /// </summary>
        public static async Task RunWithTimeout(Task task, TimeSpan timeout)
        {
            using var timeoutSource = new CancellationTokenSource();
            var tasksResult = await Task.WhenAny(task, Task.Delay(timeout, timeoutSource.Token));
            if (tasksResult == task)
            {
                // Task have been completed w/o hitting a timeout

                // Cancel timeout Task
                timeoutSource.Cancel();

                // We're inside an async method, so we don't need to call Task.Result.
                await task;
            }
            else
            {
                // "Timeout while awaiting task."
                throw new TimeoutException();
            }
        }
    }
}
