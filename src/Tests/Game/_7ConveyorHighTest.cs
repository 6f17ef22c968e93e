using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests {
  public class _7ConveyorHighTest : AbstractMapBasedTest {
    [Inject][NotNull]
    List<ConveyorBeltCC> conveyorBelts;

    [UnityTest]
    public IEnumerator _1OneDirection() {
      var b1 = Make<ConveyorBeltCC>("conveyorBeltHigh", 3, 5, 90);
      Make("conveyorBeltHigh", 4, 5, 90);
      Make("conveyorBeltHigh", 5, 5, 90);
      Make("conveyorBeltHigh", 6, 5, 90);
      Make("conveyorBeltHigh", 7, 5, 90);
      var log = Make("log", 3,5, 0);
      yield return WaitForSeconds(1);
      b1.TryLoadItemFromTile();
      var logTransform = log.transform.NN("?");
      yield return WaitUntilWithTimeout(() => (logTransform.position-new Vector3(4,0.666f,5)).sqrMagnitude<0.2f, "1");
      RunGeneralConsistencyTests();
      yield return WaitUntilWithTimeout(() => (logTransform.position-new Vector3(5,0.666f,5)).sqrMagnitude<0.2f, "1");
      RunGeneralConsistencyTests();
      yield return WaitUntilWithTimeout(() => (logTransform.position-new Vector3(6,0.666f,5)).sqrMagnitude<0.2f, "1");
      RunGeneralConsistencyTests();
      yield return WaitUntilWithTimeout(() => (logTransform.position-new Vector3(7,0.666f,5)).sqrMagnitude<0.2f, "1");
      RunGeneralConsistencyTests();
      // Still hasn't been destroyed
      AssertEq(log.GetTile(), Tile(7, 5));
    }

    [UnityTest]
    public IEnumerator _2Crossing() {
      // Left towards right
      var c1 = Make<ConveyorBeltCC>("conveyorBeltHigh", 3, 5, 90);
      var c2 = Make<ConveyorBeltCC>("conveyorBeltHigh", 4, 5, 90);
      var c3 = Make<ConveyorBeltCC>("conveyorBeltHigh", 5, 5, 90);
      var c4 = Make<ConveyorBeltCC>("conveyorBeltHigh", 6, 5, 90);
      var c5 = Make<ConveyorBeltCC>("conveyorBeltHigh", 7, 5, 90);
      // Top towards bottom
      var c6 = Make<ConveyorBeltCC>("conveyorBeltStraight", 5, 3, 0);
      var c7 = Make<ConveyorBeltCC>("conveyorBeltStraight", 5, 4, 0);
      var c8 = Make<ConveyorBeltCC>("conveyorBeltStraight", 5, 5, 0);
      var c9 = Make<ConveyorBeltCC>("conveyorBeltStraight", 5, 6, 0);
      var c10 = Make<ConveyorBeltCC>("conveyorBeltStraight", 5, 7, 0);
      yield return null;
      yield return null;
      AssertEq(c1.ins, 0);
      AssertEq(c1.outs, 1);
      AssertEq(c2.ins, 1);
      AssertEq(c2.outs, 1);
      AssertEq(c3.ins, 1);
      AssertEq(c3.outs, 1);
      AssertEq(c4.ins, 1);
      AssertEq(c4.outs, 1);
      AssertEq(c5.ins, 1);
      AssertEq(c5.outs, 0);

      AssertEq(c6.ins, 0);
      AssertEq(c6.outs, 1);
      AssertEq(c7.ins, 1);
      AssertEq(c7.outs, 1);
      
      // Out belts are the correct direction
      AssertEq(c1.outs.ElementAt(0).nextBelt, c2);
      AssertEq(c2.outs.ElementAt(0).nextBelt, c3);
      AssertEq(c3.outs.ElementAt(0).nextBelt, c4);
      AssertEq(c4.outs.ElementAt(0).nextBelt, c5);
      AssertEq(c6.outs.ElementAt(0).nextBelt, c7);
      AssertEq(c7.outs.ElementAt(0).nextBelt, c8);
      AssertEq(c8.outs.ElementAt(0).nextBelt, c9);
      AssertEq(c9.outs.ElementAt(0).nextBelt, c10);
      
      AssertEq(c8.ins, 1);
      AssertEq(c8.outs, 1);
      AssertEq(c9.ins, 1);
      AssertEq(c9.outs, 1);
      AssertEq(c10.ins, 1);
      AssertEq(c10.outs, 0);
      
      // Right one's prio should be left, so c1 wins, meaning the first one should move first
      var log1 = Make("log", 3, 5, 0);
      c1.TryLoadItemFromTile();
      // Right one already on the belt, and will have the momentum to come first
      var log2 = Make("IronBlock", 5, 3, 0);
      // Need to load it into the belt
      yield return null;
      // Give a lot of time - multiple itereations of being stalled, perhaps because the directions
      // switch each time
      yield return WaitForSeconds(10);
      #pragma warning disable NUnit2005, NUnit2003
      // We expect the first log to go through
      AssertEq(log1.GetTile(), Tile(7, 5));
      // The other is still on path to be the last of the 5
      AssertEq(log2.GetTile(), Tile(5, 7));
      #pragma warning restore NUnit2005, NUnit2003
    }

    [UnityTest]
    public IEnumerator _3RampUp() {
      Make("conveyorBeltStraight", 3, 5, 90);
      Make("conveyorBeltStraight", 4, 5, 90);
      Make("conveyorBeltRampUp", 5, 5, 90);
      Make("conveyorBeltHigh", 6, 5, 90);
      Make("conveyorBeltHigh", 7, 5, 90);
      var log = Make("log", 3,5, 0);
      yield return WaitUntilWithTimeout(() => (log.transform.position - new Vector3(4, 0.0f, 5)).sqrMagnitude<0.2f, "1");
      RunGeneralConsistencyTests();
      yield return WaitUntilWithTimeout(() => (log.transform.position - new Vector3(6, 0.666f, 5)).sqrMagnitude<0.2f, "2");
      RunGeneralConsistencyTests();
      yield return WaitUntilWithTimeout(() => (log.transform.position - new Vector3(7, 0.666f, 5)).sqrMagnitude<0.2f, "3");
      RunGeneralConsistencyTests();
      // Still hasn't been destroyed
      AssertEq(log.GetTile(), Tile(7, 5));
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _4Circle() {
      // Go around 3 times
      Make("conveyorBeltStraight", 3, 5, 90);
      Make("conveyorBeltStraight", 4, 5, 90);
      Make("conveyorBeltRampUp", 5, 5, 90);
      Make("conveyorBeltHigh", 6, 5, 90);
      Make("conveyorBeltHigh", 7, 5, 90);
      Make("conveyorBeltRampDown", 8, 5, 90);
      Make("conveyorBeltStraight", 9, 5, 0);
      Make("conveyorBeltStraight", 9, 6, 0);
      Make("conveyorBeltStraight", 9, 7, 270);
      Make("conveyorBeltStraight", 8, 7, 270);
      Make("conveyorBeltStraight", 7, 7, 270);
      Make("conveyorBeltStraight", 6, 7, 180);
      Make("conveyorBeltStraight", 6, 6, 180);
      Make("conveyorBeltStraight", 6, 5, 180);
      Make("conveyorBeltStraight", 6, 4, 180);
      Make("conveyorBeltStraight", 6, 3, 270);
      Make("conveyorBeltStraight", 5, 3, 270);
      Make("conveyorBeltStraight", 4, 3, 270);
      Make("conveyorBeltStraight", 3, 3, 0);
      Make("conveyorBeltStraight", 3, 4, 0);
      var log = Make("log", 3,5, 0);
      for (int i = 0; i < 3; i++) {
        yield return WaitUntilWithTimeout(() => log.GetTile() == Tile(9, 7), "9,7 "+i, 30);
        RunGeneralConsistencyTests();
        yield return WaitUntilWithTimeout(() => log.GetTile() == Tile(3, 3), "3,3 "+i, 30);
        RunGeneralConsistencyTests();
      }
    }

    [UnityTest, Timeout(180000)]
    public IEnumerator _4CircleMulti() {
      // Go around 3 times, but also fill the loop with items to ensure nothing ever stalls and to catch
      // some potential other cases.
      // First the belts
      Make("conveyorBeltStraight", 3, 5, 90);
      Make("conveyorBeltStraight", 4, 5, 90);
      Make("conveyorBeltRampUp", 5, 5, 90);
      Make("conveyorBeltHigh", 6, 5, 90);
      Make("conveyorBeltHigh", 7, 5, 90);
      Make("conveyorBeltRampDown", 8, 5, 90);
      Make("conveyorBeltStraight", 9, 5, 0);
      Make("conveyorBeltStraight", 9, 6, 0);
      Make("conveyorBeltStraight", 9, 7, 270);
      Make("conveyorBeltStraight", 8, 7, 270);
      Make("conveyorBeltStraight", 7, 7, 270);
      Make("conveyorBeltStraight", 6, 7, 180);
      Make("conveyorBeltStraight", 6, 6, 180);
      Make("conveyorBeltStraight", 6, 5, 180);
      Make("conveyorBeltStraight", 6, 4, 180);
      Make("conveyorBeltStraight", 6, 3, 270);
      Make("conveyorBeltStraight", 5, 3, 270);
      Make("conveyorBeltStraight", 4, 3, 270);
      Make("conveyorBeltStraight", 3, 3, 0);
      Make("conveyorBeltStraight", 3, 4, 0);
      // Then a lot of items along the whole track
      Make("log", 9,5, 0); // 1
      Make("log", 9,6, 0); // 2
      Make("log", 9,7, 0); // 3
      Make("log", 8,7, 0); // 4
      Make("log", 7,7, 0); // 5
      Make("log", 6,7, 0); // 6
      Make("log", 6,6, 0); // 7
      Make("log", 6,5, 0); // 8
      Make("log", 6,4, 0); // 9
      Make("log", 6,3, 0); // 10
      yield return WaitForSeconds(1);
      // If all the belts are proper, then each one should have both 1 in and out. If anything
      // was placed wrongly, this would pick it up
      foreach (var b in conveyorBelts) {
        AssertEq(b.ins, 1);
        AssertEq(b.outs, 1);
      }
      // Now measure the speed and that no low-level log has overtaken any of the ones placed above it
      // Actually, overtaking shouldn't happen in the first place, none of the belts can
      // do that
      var log = Make("log", 3,5, 0);
      Time.timeScale = 5;
      // For the 9,6 log to go from start to finish, it has to travel
      // 1+2+3+4+5+6 = 21 tiles. With speed 2/s, it should take only 10.5 seconds
      // or ~2 seconds with 5x timeScale
      yield return WaitForSeconds(5);
      for (int i = 0; i < 3; i++) {
        yield return WaitUntilWithTimeout(() => log.GetTile() == Tile(9, 7), "9,7 "+i, 30);
        RunGeneralConsistencyTests();
        yield return WaitUntilWithTimeout(() => log.GetTile() == Tile(3, 3), "3,3 "+i, 30);
        RunGeneralConsistencyTests();
      }
    }
  }
}
