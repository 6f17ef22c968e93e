/*
 * Play-mode tests for overhead conveyors: OverheadConveyorPath pieces are placed on a column at x
 * = 5, five frames pass, and then the tests check neighbour counts, the networks from
 * networkManager, the ordered node list returned by GetPath, and cart creation. Tests whose names
 * end in Seri repeat checks after SerializeAndDeserialize, re-reading conveyors from the injected
 * list, since references taken before the round trip are not reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using ModestTree;
using NUnit.Framework;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.TestTools;

namespace Tests
{
    public class _8OverheadConveyorTest : AbstractMapBasedTest
    {
#pragma warning disable 0649
        [Inject] [NotNull] OverheadConveyorNetworkManager networkManager;
        /// <summary>
        /// Read only for its Count; one three-piece line is expected to yield exactly one cart.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] List<OverheadConveyorCartCC> carts;
        /// <summary>
        /// Indexed as 0, 1, 2 in the same order the pieces are created at y = 2, 3, 4.
        /// </summary>
        [Inject] [NotNull] [ItemNotNull] List<OverheadConveyorCC> conveyors;
#pragma warning restore 0649
        
        [UnityTest]
        public IEnumerator BasicSetupSeri()
        {
            // Three pieces in a straight line at (5,2), (5,3) and (5,4); the GetComponent results
            // are discarded and reached later through the conveyors list.
            objectFactory.Create("OverheadConveyorPath", 5, 2).GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 3).GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 4).GetComponent<OverheadConveyorCC>();

            // Five frames pass before connections are checked.
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            
            // The two ends have one connected node and the middle piece has two.
            AssertEq(conveyors[0].NN("?").connectedNodes.Count, 1);
            AssertEq(conveyors[1].NN("?").connectedNodes.Count, 2);
            AssertEq(conveyors[2].NN("?").connectedNodes.Count, 1);
            
            RunGeneralConsistencyTests();
            
            yield return SerializeAndDeserialize();
            
            AssertEq(conveyors[0].NN("?").connectedNodes.Count, 1);
            AssertEq(conveyors[1].NN("?").connectedNodes.Count, 2);
            AssertEq(conveyors[2].NN("?").connectedNodes.Count, 1);
        }
            
        [UnityTest]
        public IEnumerator SimplePathSeri()
        {
            var (n1, n2, n3) = (objectFactory.Create("OverheadConveyorPath", 5, 2).GetComponent<OverheadConveyorCC>(),
                objectFactory.Create("OverheadConveyorPath", 5, 3).GetComponent<OverheadConveyorCC>(),
                objectFactory.Create("OverheadConveyorPath", 5, 4).GetComponent<OverheadConveyorCC>());
            
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;

            // Each null check throws with the variable's name so a failure shows which piece is
            // missing.
            if (n1 == null)
                throw new NullReferenceException("n1");
            if (n2 == null)
                throw new NullReferenceException("n2");
            if (n3 == null)
                throw new NullReferenceException("n3");
            
            // The three pieces form a single network of three nodes.
            AssertEq(networkManager.GetNetworks().Count, 1);
            AssertEq(networkManager.GetNetwork(n1).Count, 3);
            
            // The path from n1 to n3 must list all three nodes in placement order, ends included.
            var path = networkManager.GetPath(n1, n3);
            ModestTree.Assert.IsNotNull(path, "path");
            if (path == null)
                throw new NullReferenceException("path");
            
            AssertEq(path.Count(), 3);
            AssertEq(path.ElementAt(0), n1);
            AssertEq(path.ElementAt(1), n2);
            AssertEq(path.ElementAt(2), n3);
            
            RunGeneralConsistencyTests();
            yield return SerializeAndDeserialize();

            // After the round trip the tuple variables are replaced with list entries, and the
            // same network and path checks run again.
            n1 = conveyors[0];
            n2 = conveyors[1];
            n3 = conveyors[2];
            
            if (n1 == null)
                throw new NullReferenceException("n1");
            if (n2 == null)
                throw new NullReferenceException("n2");
            if (n3 == null)
                throw new NullReferenceException("n3");
            
            AssertEq(networkManager.GetNetworks().Count, 1);
            AssertEq(networkManager.GetNetwork(n1).Count, 3);
            
            path = networkManager.GetPath(n1, n3);
            if (path == null)
                throw new NullReferenceException("path");
            
            AssertEq(path.Count(), 3);
            AssertEq(path.ElementAt(0), n1);
            AssertEq(path.ElementAt(1), n2);
            AssertEq(path.ElementAt(2), n3);
        }

        [UnityTest]
        public IEnumerator Intersection()
        {
            // A vertical line from (5,2) to (5,6) plus a branch at (3,4) and (4,4) that meets it
            // at (5,4), the n3 piece, for seven nodes in one network.
            var (n1, n2, n3, n4) = (objectFactory.Create("OverheadConveyorPath", 5, 2).GetComponent<OverheadConveyorCC>(),
                objectFactory.Create("OverheadConveyorPath", 5, 3).GetComponent<OverheadConveyorCC>(),
                objectFactory.Create("OverheadConveyorPath", 5, 4).GetComponent<OverheadConveyorCC>(),
                objectFactory.Create("OverheadConveyorPath", 5, 5).GetComponent<OverheadConveyorCC>());
            objectFactory.Create("OverheadConveyorPath", 5, 6);
            objectFactory.Create("OverheadConveyorPath", 3, 4);
            objectFactory.Create("OverheadConveyorPath", 4, 4);

            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            
            AssertEq(networkManager.GetNetworks().Count, 1);
            
            if (n1 == null)
                throw new NullReferenceException("n1");
            AssertEq(networkManager.GetNetwork(n1).Count, 7);
            
            if (n4 == null)
                throw new NullReferenceException("n4");
            // The path from n1 to n4 must stay on the straight column, four nodes long, without
            // entering the branch or the (5,6) piece.
            var path = networkManager.GetPath(n1, n4);
            if (path == null)
                throw new NullReferenceException("path");
            ModestTree.Assert.IsNotNull(path, "path");
            
            AssertEq(path.Count(), 4);
            AssertEq(path.ElementAt(0), n1);
            AssertEq(path.ElementAt(1), n2);
            AssertEq(path.ElementAt(2), n3);
            AssertEq(path.ElementAt(3), n4);
        }
        
        [UnityTest]
        public IEnumerator CartIsCreatedSeri()
        {
            // One second passes before any piece is placed, and one more before the cart count is
            // checked.
            yield return WaitForSeconds(1);
            
            objectFactory.Create("OverheadConveyorPath", 5, 2).GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 3).GetComponent<OverheadConveyorCC>();
            objectFactory.Create("OverheadConveyorPath", 5, 4).GetComponent<OverheadConveyorCC>();

            yield return WaitForSeconds(1);
            
            RunGeneralConsistencyTests();
            
            AssertEq(carts.Count, 1);
            
            yield return SerializeAndDeserialize();
            // One more frame passes after the round trip before the count is checked again.
            yield return null;
            
            // 1 logistics path has 1 cart
            AssertEq(carts.Count, 1);
        }
    }
}
