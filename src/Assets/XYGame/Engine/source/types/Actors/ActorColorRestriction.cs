/*
 * Restricts which tiles an actor may use, first by faction and then by a set of claim colors from
 * 0 to 4. An empty color set means there is no color restriction. Activate, Deactivate and Toggle
 * each fire the settler color-assignment signal after they change the set.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;

[System.Serializable]
[Bind(Bind.From.New)]
public class ActorColorRestriction {
    [UnityEngine.SerializeField]
    [NotNull]
    public List<int> colors = new List<int>();

    [NotNull]
    private readonly Signal.SettlerColorAssignmentChanged assignmentChanged;

    /// <summary>
    /// A new restriction allows only tiles claimed with color 0, until colors are added or all of
    /// them are removed.
    /// </summary>
    private ActorColorRestriction([NotNull] Signal.SettlerColorAssignmentChanged assignmentChanged) {
        this.assignmentChanged = assignmentChanged;
        colors.Add(0);
    }

    internal bool ColorIsActive(int v) {
        return colors.Contains(v);
    }

    internal bool AnyColorSpecified() {
        return colors.Count > 0;
    }

    public bool CanAccess([NotNull] ActorCC actor, [NotNull] MonoBehaviour mb)
    {
        if (actor == null) {
            throw new ArgumentNullException(nameof(actor));
        }
        if (mb == null) {
            throw new ArgumentNullException(nameof(mb));
        }
        return CanAccess(actor, TileManager.Get(mb));
    }

    public bool CanAccess([NotNull] ActorCC actor, [NotNull] GameObject go) {
        if (actor == null) {
            throw new ArgumentNullException(nameof(actor));
        }
        if (go == null) {
            throw new ArgumentNullException(nameof(go));
        }
        return CanAccess(actor, TileManager.Get(go));
    }

    /// <summary>
    /// Both conditions must hold: the faction must match, and the color list must be empty or
    /// contain the tile's claim color. With colors {0, 2}, a same-faction tile claimed as 2 passes
    /// and one claimed as 3 fails. A null tile always fails.
    /// </summary>
    public bool CanAccess([NotNull] ActorCC actor, [CanBeNull] Tile t) {
        if (t == null) {
            return false;
        }
        return actor.faction == t.faction && (!AnyColorSpecified() || colors.Contains(t.claim.color));
    }

    public void Activate(int c) {
        // Valid colors are 0 through 4, the same five values that AddAll adds.
        if (c < 0 || c > 4) {
            throw new ArgumentException("Invalid color " + c);
        }
        colors.SafeAdd(c);
        assignmentChanged.Fire();
    }

    public void Deactivate(int c) {
        if (c < 0 || c > 4) {
            throw new ArgumentException("Invalid color " + c);
        }
        colors.SafeRemove(c);
        assignmentChanged.Fire();
    }

    public void Toggle(int c) {
        if (c < 0 || c > 4) {
            throw new ArgumentException("Invalid color " + c);
        }
        colors.Toggle(c);
        assignmentChanged.Fire();
    }

    public void AddAll() {
        for (int i = 0; i < 5; i++) {
            if (!colors.Contains(i)) {
                colors.Add(i);
            }
        }
    }
}
