/*
 * A conveyor stress test: it fills a 14 by 14 area with straight belts whose direction alternates
 * by row, edged by belts at x = 2 and x = 17. It then scatters 75 logs, runs 150 seconds at ten
 * times speed and asserts no tagRepo item ends above z = 10.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using NUnit.Framework;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;
using UnityEngine.TestTools;

namespace Tests
{
    public class _8ConveyorPerfTest : AbstractMapBasedTest
    {
        [UnityTest, Timeout(300*1000)]
        public IEnumerator BeltScapeMany()
        {
            Time.timeScale = 10;
            yield return null;
            for (var y = 3; y < 17; y++)
            {
                yield return null;
                for (var x = 3; x < 17; x++)
                {
                    // Even rows use rotation 90 and odd rows 270, so neighbouring rows run
                    // opposite ways.
                    Make("ConveyorBeltStraight", x, y, y % 2 == 0 ? 90 : 270);
                }
                Make("ConveyorBeltStraight", 2, y, y % 2 == 0 ? 90 : 180);
                Make("ConveyorBeltStraight", 17, y, y % 2 == 0 ? 180 : 270);
            }
            for (var y = 0; y < 75; y++)
            {
                // Random.value lies in [0, 1], so each log starts between 4 and 14 on both axes.
                Make("Log", 4+Random.value*10, 4+Random.value*10);
            }

            yield return WaitForSeconds(150);
            
            var gos = tagRepo.Items.Where(i=>i.transform.position.z > 10);
            AssertEq(gos, 0);
        }
    }
}
