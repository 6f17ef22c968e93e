/*
 * Base class for cursor actions. Every hook is virtual with an empty or default body, so a
 * subclass overrides only the steps it needs, and dependencies arrive by injection. undoQueue and
 * buildableOverlay are optional and may be null, so subclasses must check them before use.
 */
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

public abstract class AbstractDo
{
    [NotNull]
    [Inject]
    protected TagRepo tagRepo;
    
    [NotNull]
    [Inject]
    protected InputManager inputManager;

    [NotNull]
    [Inject]
    protected InputUtil inputUtil;

    [NotNull]
    [Inject]
    protected Signal.SoundEvent soundEvent;

    [NotNull]
    [Inject]
    protected CursorRepo cursorRepo;

    [CanBeNull]
    [InjectOptional]
    protected UndoQueue undoQueue;

    [InjectOptional]
    protected BuildableOverlay buildableOverlay;

    public virtual void ClearBlueprint([NotNull] GameObject preview)
    {
        // Object here is UnityEngine.Object; the destroy takes effect at the end of the frame, not
        // at once.
        Object.Destroy(preview);
    }

    public virtual bool UseCorrectedMousePosition()
    {
        return true;
    }

    public virtual void UpdateBlueprint([NotNull]GameObject blueprint)
    {

    }
    [CanBeNull]
    public virtual GameObject CreateCursorObject()
    {
        return null;
    }

    public virtual void UpdateBlueprintPosition([NotNull]GameObject blueprint, Vector3 pos)
    {
    }

    public virtual void OnSelect(
        [CanBeNull] GameObject objects,
        [NotNull] IEnumerable<Tile> tiles
        )
    {

    }

    [CanBeNull]
    public virtual string IconName()
    {
        return null;
    }

    [CanBeNull]
    public virtual string ButtonID()
    {
        return null;
    }

    [CanBeNull]
    public virtual Texture2D CursorIcon()
    {
        return cursorRepo.normal;
    }

    [CanBeNull]
    public virtual Texture2D Icon()
    {
        // No icon name means no icon; otherwise the name is looked up in IconTextureBuffer.
        return IconName() == null ? null : IconTextureBuffer.Get(IconName());
    }

    public virtual void Activate()
    {

    }
    public virtual void Deactivate()
    {

    }

    public virtual void Update()
    {
    }
}
