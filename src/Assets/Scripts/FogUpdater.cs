/*
 * Drives a volumetric fog component from the injected fog settings and the day/night value.
 * MainFogUpdate is the per-frame entry point. On its first call it runs InitFog, which loads a fog
 * profile from Resources by preset name and sizes the fog area from the map size. Each call then
 * recomputes the fog alpha and switches the component on or off.
 */
using JetBrains.Annotations;
using UnityEngine;
using VolumetricFogAndMist;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single)]
public class FogUpdater
{
    bool inited;
    
    [Inject][NotNull]
    PlayerSettings playerSettings;
    
    [Inject][NotNull]
    ShaderInfo shaderInfo;
    
    [Inject, NotNull]
    VolumetricFogAndMist.VolumetricFog fogAndMist;
    
    [Inject, NotNull]
    DayNight dayNight;
    
    [Inject, NotNull]
    MapSizeInfo mapSize;

    [Inject, NotNull]
    GameObjectManager manager;

    public void MainFogUpdate()
    {
        if (!inited)
        {
            InitFog();
        }

        if (fogAndMist != null)
        {
            UpdateFogStrength();
        }
    }

    void UpdateFogStrength()
    {
        // Blends day and night fog by day^1.5 and (1-day)^1.5. At day=1 this gives FogDay, at
        // day=0 FogNight, and at day=0.5 about 0.354*(FogDay+FogNight).
        float color = shaderInfo.FogDay * Mathf.Pow(dayNight.day, 1.5f) + shaderInfo.FogNight * Mathf.Pow(1 - dayNight.day, 1.5f);
        // Fog below 0.05, fog turned off in player settings, or a null manager all disable the
        // component instead.
        if (color > 0.05f && playerSettings.Fog && manager!=null)
        {
            if (!fogAndMist.enabled)
                fogAndMist.enabled = true;

            fogAndMist.alpha = color;
            fogAndMist.fogAreaFollowMode = FOG_AREA_FOLLOW_MODE.RESTRICT_TO_XZ_PLANE;
            fogAndMist.fogAreaCenter = manager.gameObject;
        }
        else
        {
            if (fogAndMist.enabled)
                fogAndMist.enabled = false;
        }
    }

    void InitFog()
    {
        // The flag is set before loading, so a missing profile throws once and InitFog is not
        // attempted again on later calls.
        this.inited = true;
        
        if (fogAndMist != null && shaderInfo.FogPreset!=null)
        {
            var profile = Resources.Load<VolumetricFogProfile>("fogpresets/" + shaderInfo.FogPreset);
            if(profile==null)
                throw new System.NullReferenceException("fogpreset");
            fogAndMist.profile = profile;
            // The radius is 70% of the map size as an int, so a map size of 100 gives 70.
            fogAndMist.fogAreaRadius = (int)mapSize*0.7f;
            fogAndMist.fogVoidRadius = shaderInfo.VoidRadius;
            fogAndMist.fogVoidFallOff = 1.5f;
        }
    }
}
