/*
 * Checks that selecting a placed log through the selection controller sets it as the selected
 * object and fires both the selection-changed and arrow-update signals.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Signal;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.TestTools;
using Zenject;

namespace Tests
{
    [Serializable]
    public class _2BasicUITest : AbstractMapBasedTest
    {
        [Inject] [NotNull] SelectionChanged selectionChanged;
        [Inject] [NotNull] ArrowUpdateRequest arrowUpdateRequest;
        [Inject] [NotNull] SelectionController selectionController;

        [UnityTest]
        public IEnumerator SelectALog()
        {
            var logObject = objectFactory.Create(objectTypeRepo.Get("Log"), 3, 3);
            AssertNull(selectionController.SelectedObject);
            var selectionChangedFired = false;
            var arrowUpdateRequestFired = false;
            // The listeners only flip local flags, so the checks right after SelectObject show
            // both signals fire during that call, with no frame wait.
            selectionChanged.Listen((a, b, c) => selectionChangedFired = true);
            arrowUpdateRequest.Listen(() => arrowUpdateRequestFired = true);
            RunGeneralConsistencyTests();
            selectionController.SelectObject(logObject);
            AssertEq(selectionController.SelectedObject, logObject);
            AssertEq(selectionChangedFired, true);
            AssertEq(arrowUpdateRequestFired, true);
            RunGeneralConsistencyTests();
            // Nothing is awaited; the method is a coroutine only so it can run as a UnityTest.
            yield break;
        }
    }
}
