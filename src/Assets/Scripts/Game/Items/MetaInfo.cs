/*
 * Holds the metadata for one placed game object: its ObjectType, display name, faction, prefab
 * variation and mining fields. Prefabs loads the templates from type.modelInfo for prefabNum on
 * first read, caches them, and passes each template to ObjectMaterialCombiner.CheckPresent once.
 * Icon asks modelInfo again on every read, takes the last template's icon, and falls back to the
 * buffered "Empty" texture on any failure. The constructor builds the display name from the type's
 * localized name plus the second space-separated word of the raw name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;

[Serializable]
public class MetaInfo {
    [NotNull] public readonly ObjectType type;
    [NotNull] public string givenname;
    public string SpawnOnMine;

    public List<string> mineableContentLeft;
    public bool randomMineableContent;
    /// <summary>
    /// Can have random variation of building case.
    /// </summary>
    public int prefabNum;

    public List<GameObject> additionalSpawns;
    /// <summary>
    /// Cache behind Prefabs; it stays null until the first successful load.
    /// </summary>
    VoxTemplate[] _Prefabs;
    public VoxTemplate[] Prefabs {
        get {
            if(_Prefabs == null) {
                _Prefabs = type.modelInfo.GetPrefabs(prefabNum);
                // Throwing here leaves the cache null, so the next read of Prefabs tries
                // GetPrefabs again.
                if(_Prefabs == null) throw new NullReferenceException(nameof(_Prefabs));
                foreach(var voxTemplate in _Prefabs) {
                    ObjectMaterialCombiner.CheckPresent(voxTemplate);
                }
            }
            return _Prefabs;
        }
    }

    [NotNull]
    public Texture2D Icon {
        get {
            try {
                // Does not use the Prefabs cache, and Last() throws on an empty array; that
                // exception is caught below like the null checks.
                var voxTemplate = type.modelInfo.GetPrefabs(prefabNum).Last();
                if(voxTemplate == null) throw new ArgumentNullException(nameof(voxTemplate));
                var voxTemplateIcon = voxTemplate.icon;
                if(voxTemplateIcon == null) {
                    throw new ArgumentNullException("voxTemplateIcon for " + givenname + " " + type?.name);
                }

                return voxTemplateIcon;
            }
            catch(Exception e1) {
                Debug.LogError($"Error getting icon for {givenname}: {e1}");
                // Any failure is logged and replaced by the "Empty" icon, so callers get a texture
                // unless that one is missing too.
                return IconTextureBuffer.Get("Empty") ?? throw new Exception("Empty icon is null");
            }
        }
    }

    public override string ToString() => type + ", " + faction;
    /// <summary>
    /// Starts as Neutral and changes only through SetFaction.
    /// </summary>
    public Faction faction { get; private set; } = Faction.Neutral;

    internal MetaInfo([NotNull]string __name, [NotNull]ObjectType _type, int _prefabnum) {
        if(__name == null) throw new ArgumentNullException(nameof(__name));
        if(_type == null) throw new ArgumentNullException(nameof(_type));
        type = _type;
        prefabNum = _prefabnum;
        try {
            // For "House 3" the split gives ["House", "3"], so givenname becomes localizedName + "
            // 3". For "A B C" only "B" is kept, and a name with no space throws
            // IndexOutOfRangeException, which falls back to the raw name.
            var num = __name.Split(' ')[1];
            givenname = _type.localizedName + " " + num;
        }
        catch(Exception) {
            givenname = __name;
        }

        mineableContentLeft = null;
        SpawnOnMine = null;
        _Prefabs = null;
    }

    public void SetFaction(Faction faction1) {
        faction = faction1;
    }
}
