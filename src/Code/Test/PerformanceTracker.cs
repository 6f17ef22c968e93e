/*
 * Measures heap growth in bytes and elapsed milliseconds from construction to Dispose, so it is
 * meant to wrap a block with using; results are logged, with a warning above a limit and an error
 * above twice it.
 */
using System;
using JetBrains.Annotations;
using NUnit.Framework;
using TMPro;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;
using Debug = UnityEngine.Debug;
namespace Tests
{
    internal class PerformanceTracker : IDisposable
    {
        private readonly int limitMemory;
        private readonly int limitTime;

        private long tickCount;
        private long memory;

        public PerformanceTracker(int limitMemory, int limitTime)
        {
            this.limitMemory = limitMemory;
            this.limitTime = limitTime;

            // Forcing a collection first keeps leftover garbage out of the baseline.
            GC.Collect();
            memory = GC.GetTotalMemory(true);
            tickCount = Environment.TickCount;
        }

        public void Dispose()
        {
            GC.Collect();
            long memoryUsed = GC.GetTotalMemory(true) - memory;
            long timeUsed = Environment.TickCount - tickCount;

            Debug.Log($"memoryUsed = {memoryUsed}b   timeUsed = {timeUsed}ms");

            // With limitMemory 1000, 1500 bytes gives a warning and 2500 an error; a negative
            // difference, when collection freed more than was allocated, passes.
            if (memoryUsed > limitMemory * 2)
            {
                Debug.LogError($"Too much memory used: {memoryUsed}/{limitMemory}");
            }
            else if (memoryUsed > limitMemory)
            {
                Debug.LogWarning($"Too much memory used: {memoryUsed}/{limitMemory}");
            }

            if (timeUsed > limitTime * 2)
            {
                Debug.LogError($"Too much time used: {timeUsed}/{limitTime}");
            }
            else if (timeUsed > limitTime)
            {
                Debug.LogWarning($"Too much time used: {timeUsed}/{limitTime}");
            }
        }
    }
}
