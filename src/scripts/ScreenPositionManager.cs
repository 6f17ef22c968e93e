/*
 * Keeps four camera bookmarks. Pressing a ScreenPosition button with shift or control stores the
 * camera target's ground position, the controller's target height and the shared rotation;
 * pressing it alone restores them. Init fills all four with the current view, so restoring a slot
 * that was never saved returns there.
 */
using UnityEngine;
using Zenject;
using JetBrains.Annotations;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single)]
public class ScreenPositionManager : MonoBehaviour
{
    public class ScreenState
    {
        /// <summary>
        /// Holds world x and z; y here is world z.
        /// </summary>
        public Vector2 position;
        public float height;
        public float rotation;
    }
    
    [NotNull, Inject]
    CameraController cc;
    
    [NotNull, Inject]
    CameraTarget cameraTarget;
    
    [NotNull, Inject]
    InputUtil inputUtil;

    [NotNull]
    public ScreenState s1 = new ScreenState();
    [NotNull]
    public ScreenState s2 = new ScreenState();
    [NotNull]
    public ScreenState s3 = new ScreenState();
    [NotNull]
    public ScreenState s4 = new ScreenState();

    public void Update()
    {
        if(inputUtil == null)
            return;
        
        if (Input.GetButtonDown("ScreenPosition 1"))
        {
            if (inputUtil.shift() || inputUtil.control())
            {
                Save(ref s1);
            }
            else
            {
                Restore(s1);
            }
        }
        if (Input.GetButtonDown("ScreenPosition 2"))
        {
            if (inputUtil.shift() || inputUtil.control())
                Save(ref s2);
            else
                Restore(s2);
        }
        if (Input.GetButtonDown("ScreenPosition 3"))
        {
            if (inputUtil.shift() || inputUtil.control())
                Save(ref s3);
            else
                Restore(s3);
        }
        if (Input.GetButtonDown("ScreenPosition 4"))
        {
            if (inputUtil.shift() || inputUtil.control())
                Save(ref s4);
            else
                Restore(s4);
        }
    }

    public void Init()
    {
        Save(ref s1);
        Save(ref s2);
        Save(ref s3);
        Save(ref s4);
    }

    /// <summary>
    /// Replaces the slot with a new object, which is why it takes ref; if the target or its
    /// transform is missing, the slot keeps its previous state.
    /// </summary>
    void Save(ref ScreenState s)
    {
        if (cameraTarget != null && cameraTarget.transform != null)
        {
            s = new ScreenState
            {
                position = cameraTarget.transform.position.XZ(),
                height = cc.heighttarget,
                rotation = CameraRotationSync.rotation
            };
        }
    }

    void Restore([CanBeNull] ScreenState s)
    {
        if(s == null)
            return;
        
        // position.y goes in as world z.
        cameraTarget.Set(s.position.x, s.position.y);
        // Setting both the current and target height makes the restored height apply at once.
        cc.height = s.height;
        cc.heighttarget = s.height;
        cc.UpdateDoF();
        CameraRotationSync.rotation = s.rotation;
        // Besides setting the static rotation, pushes it to every CameraRotationSync in the scene.
        foreach(var cs in FindObjectsOfType<CameraRotationSync>())
            cs.ForceUpdate(s.rotation);
    }
}
