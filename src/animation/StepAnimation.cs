/*
 * An animation stored as a list of frame indices that repeats in a cycle.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
[CreateAssetMenu]
public class StepAnimation : ScriptableObject { 
    
    [SerializeField]
    public bool syncToBeat;

    [SerializeField]
    public List<int> steps = new List<int>();

    public int GetFrame(int i) {
        if (this == null) {
            Debug.LogError("step animation is null");
            return 0;
        }
        if (steps == null) {
            Debug.LogError("steps for animation "+name);
            return 0;
        }
        // The index wraps around; with steps [3,4,5], i = 7 gives 7 % 3 = 1, which is frame 4. i
        // must not be negative, and an empty list throws on the modulo.
        return steps[i % steps.Count];
    }
}
