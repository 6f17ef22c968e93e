/*
 * Moves the point the camera tracks across the map. Each frame it either snaps to a followed
 * object (a zone's center, otherwise the object's position) or drifts by linearspeed and is
 * clamped to 10 units beyond the map edges. Edge scrolling through ProcessMouseMove, the Scroll
 * methods and Set move it directly on the ground plane, and every Scroll call clears follow. Init
 * places it above the ship and reads EventSystem.current one frame later through
 * nextFrameManager5. This class only ever sets the scrolled flags to true.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using UnityEngine.EventSystems;
using JetBrains.Annotations;

/// <summary>
/// When free roaming, where the camera should look at
/// and follow this object
/// </summary>
[AddComponentMenu("G/CameraTarget")]
[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single)]
public class CameraTarget : MonoBehaviour
{
    /// <summary>
    /// World units per second in free mode; it is scaled by unscaled time, so drifting continues
    /// when Time.timeScale is zero.
    /// </summary>
    public Vector3 linearspeed;
    
    public bool scrolledUp, scrolledDown, scrolledLeft, scrolledRight;

    /// <summary>
    /// Fractions of the screen: the wide band is the outer 3% and only works when the pointer is
    /// not over UI; the thin band, 0.3%, scrolls even over UI.
    /// </summary>
    float MouseBorderScrollBorder = 0.03f; 
    float MouseBorderScrollBorderThin = 0.003f; 

    [CanBeNull]
    [NonSerialized]
    public GameObject follow = null;

    [NotNull, Inject]
    MapSizeInfo mapSize;
    [NotNull, Inject]
    Camera sceneCamera;
    [NotNull, Inject]
    PlayerSettings playerSettings;
    [NotNull, Inject]
    InputUtil inputUtil;
    [NotNull, Inject]
    NextFrameManager5 nextFrameManager5;
    [CanBeNull]
    EventSystem eventSystem;
    
    float scrollSpeed
    {
        get
        {
            // 3f/3f for normal at default setting = 1, 6f/3f for the highest setting (2) = 4
            return 3f * Mathf.Pow(playerSettings.ScrollSpeed.value / 3f, 2f);
        }
    }

    public void Init()
    {
        if (this != null && ShipCC.instance != null && transform != null && ShipCC.instance.transform != null)
            transform.position = ShipCC.instance.transform.position + Vector3.up * 1f;

        // eventSystem stays null until this callback runs, which makes eventSystemOk false, so
        // until then only the thin border scrolls.
        nextFrameManager5.Register(() =>
        {
            eventSystem = EventSystem.current;
        });
    }

    void Update()
    {
        // Following takes priority and skips both linearspeed drift and the map clamp.
        if (follow != null)
        {
            UpdateTargetFollow(follow);

            return;
        }
        
        UpdateTargetFree();
    }
    
    void UpdateTargetFree()
    {
        if (this != null && transform != null && mapSize != null)
        {
            transform.position += linearspeed * UnityEngine.Time.unscaledDeltaTime;

            // Limit to map size:
            if (transform.position.x < -10f) transform.position = new Vector3(-10f, 0, transform.position.z);
            if (transform.position.z < -10f) transform.position = new Vector3(transform.position.x, 0, -10f);

            if (transform.position.x > mapSize + 10) transform.position = new Vector3(mapSize + 10, 0, transform.position.z);
            if (transform.position.z > mapSize + 10) transform.position = new Vector3(transform.position.x, 0, mapSize + 10);
        }
    }
    
    void UpdateTargetFollow([NotNull] GameObject _follow)
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");
        
        var zone = _follow.GetComponent<ZoneCC>();

        if (zone != null)
        {
            transform.position = zone.GetCenter();
        }
        else
        {
            transform.position = _follow.SafePosition();
        }
    }

    public void Follow([CanBeNull] GameObject go)
    {
        follow = go;
    }

    public void ProcessMouseMove(float x, float y)
    {
        if(!inputUtil.MouseOnScreen())
        {
            return;
        }
        
        // In this case we might be interacting with UI (like scrolling the research tab or clicking on zones panel), 
        // so the camera should not move
        bool eventSystemOk = (eventSystem != null && !eventSystem.IsPointerOverGameObject());
        
        if (playerSettings.BorderScroll.value > 0)
        {
            // && binds tighter than ||: the wide band needs eventSystemOk, while the thin band
            // scrolls on its own.
            if (x < MouseBorderScrollBorder && eventSystemOk || x < MouseBorderScrollBorderThin)
                ScrollLeft();
            if (x > 1f - MouseBorderScrollBorder && eventSystemOk || x > 1 - MouseBorderScrollBorderThin)
                ScrollRight();

            // Vertical thresholds are scaled by width/height so the band is the same number of
            // pixels thick as the horizontal one; at 1920x1080, 0.03 × 1.78 ≈ 0.053 of the height
            // is about 58 px, matching 0.03 × 1920.
            if (y < MouseBorderScrollBorder * Screen.width / Screen.height && eventSystemOk || y < MouseBorderScrollBorderThin * Screen.width / Screen.height)
                ScrollDown();
            if (y > 1f - MouseBorderScrollBorder * Screen.width / Screen.height && eventSystemOk || y > 1 - MouseBorderScrollBorderThin * Screen.width / Screen.height)
                ScrollUp();
        }
        
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");

        // Keeps the target on the ground plane whether or not any scroll ran.
        var pos = transform.position;
        pos.y = 0f;
        transform.position = pos;
    }
    
    public void ScrollDown()
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");
        
        // Uses the horizontal part of the camera's up vector as screen-up on the map, so its
        // length, and thus the speed, depends on the camera tilt.
        var vec = sceneCamera.SafeRotation() * Vector3.up * scrollSpeed * Time.unscaledDeltaTime;
        transform.position -= new Vector3(vec.x, 0, vec.z);
        scrolledDown = true;
        // Manual scrolling ends any follow.
        Follow(null);
    }

    public void ScrollUp()
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");

        var vec = sceneCamera.SafeRotation() * Vector3.up * scrollSpeed * Time.unscaledDeltaTime;
        transform.position += new Vector3(vec.x, 0, vec.z);
        scrolledUp = true;
        Follow(null);
    }

    public void ScrollRight()
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");

        // Dividing by aspect slows sideways scrolling on wide screens; at 16:9 it is 0.5625 of the
        // raw speed.
        var vec = sceneCamera.SafeRotation() * Vector3.right * scrollSpeed * Time.unscaledDeltaTime / sceneCamera.aspect;
        transform.position += new Vector3(vec.x, 0, vec.z);
        scrolledRight = true;

        Follow(null);
    }

    public void ScrollLeft()
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");

        var vec = sceneCamera.SafeRotation() * Vector3.right * scrollSpeed * Time.unscaledDeltaTime / sceneCamera.aspect;
        transform.position -= new Vector3(vec.x, 0, vec.z);
        scrolledLeft = true;
        Follow(null);
    }

    public void FinishDragTutorial()
    {
        // Marks all four directions as used at once.
        scrolledUp = scrolledDown = scrolledLeft = scrolledRight = true;
    }

    public void Set(float x, float z)
    {
        if (this == null) throw new NullReferenceException("this");
        if (transform == null) throw new NullReferenceException("transform");

        transform.position = new Vector3(x, 0, z);
    }

    /// <summary>
    /// Go to next instance of object that has this type. 
    /// </summary>
    /// <param name="listOfObjects"></param>
    [CanBeNull]
    public GameObject FollowNext([NotNull] System.Collections.Generic.IEnumerable<GameObject> listOfObjects)
    {
        // Starts at the first element when nothing is followed or the followed object is not in
        // the list; with three objects and the third followed, (1 + 2) % 3 wraps back to 0. An
        // empty sequence makes ElementAt throw.
        int index = 0;
        
        if (follow != null && listOfObjects.Contains(follow))
        {
            index = (1 + listOfObjects.IndexOf(follow)) % listOfObjects.Count();
        }
        
        var obj = listOfObjects.ElementAt(index);
        
        Follow(obj);

        return obj;
    }
}
