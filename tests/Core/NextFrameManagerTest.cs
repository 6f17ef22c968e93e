/*
 * Checks that an action registered with NextFrameManager5 runs exactly once, on the tenth frame
 * after it is registered: not within nine frames, and not again in ten more.
 */
using NUnit.Framework;
using UnityEngine;

public class NextFrameManagerTest
{
    [Test]
    public void RegisteredActionRunsOnceAtTheIntervalAfterNext()
    {
        EngineLoop.Reset();
        NextFrameManager5 manager = new GameObject("NextFrameManager5").AddComponent<NextFrameManager5>();
        int runs = 0;
        manager.Register(() => runs++);

        EngineLoop.RunFrames(9);
        Assert.AreEqual(0, runs);
        EngineLoop.RunFrames(1);
        Assert.AreEqual(1, runs);
        EngineLoop.RunFrames(10);
        Assert.AreEqual(1, runs);
    }
}
