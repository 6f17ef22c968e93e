/*
 * Loads the ore crushing scenario at ten times speed with no player action. The test passes once
 * any tagged item of type IronBlock exists and fails if none appears before the 500 limit.
 */
using System.Collections;
using System.Linq;
using NUnit.Framework;
using UnityEngine;
using UnityEngine.TestTools;

namespace Tests
{
    public class _9TutorialOreCrushingTest : AbstractTutorialTest
    {
        [UnityTest, Timeout(600000)]
        public IEnumerator TutorialOreCrushing()
        {
            InitFromScenario("TutorialOreCrushing");
            Time.timeScale = 10;
            
            yield return this.WaitUntilWithTimeout(IronCreated, "iron block creation", 500);
        }

        private bool IronCreated()
        {
            return tagRepo.Items.Any(item => item != null && ExtMetaGameObject.GetObjectType(item).name == "IronBlock");
        }
    }
}
