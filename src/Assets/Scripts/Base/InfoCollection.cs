/*
 * Holds the component infos that together describe one kind of game object, with typed lookups
 * over them. Init appends components and runs PostInit, which registers localization, recipe and
 * enemy camp infos with the injected repositories, so injection must happen before Init. Init then
 * stamps every component with this collection's name. For Unity serialization the list is
 * flattened into parallel type-name and JSON lists and rebuilt from them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class InfoCollection : ISerializationCallbackReceiver {

    [NotNull] public string basefilename;
    [NotNull] public readonly string name;

    /// <summary>
    /// Parallel to _types: entry i holds the JSON of elements[i] and is read back by the same
    /// index.
    /// </summary>
    [SerializeField] List<string> _content;
    [SerializeField] List<string> _types;
    [NotNull, Inject] LocalizationRepo localizationRepo;
    [NotNull, Inject] WorkshopRecipeRepository recipieRepository;
    [NotNull, Inject] EnemyCampRepo enemyCampRepo;
    [System.NonSerialized] [NotNull, ItemNotNull] public List<ComponentInfo> elements = new List<ComponentInfo>();

    public InfoCollection([NotNull] string basefilename, [NotNull] string name) {
        this.basefilename = basefilename;
        this.name = name;
    }

    public void Add([NotNull] ComponentInfo e) {
        elements.Add(e);
    }

    public void AddRange([NotNull] IEnumerable<ComponentInfo> i) {
        foreach (var info in i) {
            elements.Add(info);
        }
    }

    [Pure, CanBeNull]
    public T CI<T>() where T : ComponentInfo {
        // Returns the first T in list order, or null when none matches; a second component of the
        // same type is never seen.
        return elements.Select(ci => ci as T).NotNull().FirstOrDefault();
    }

    public bool HasCI<T>([CanBeNull] out T component) where T : ComponentInfo {
        var comp = elements.Select(ci => ci as T).NotNull().FirstOrDefault();
        if (comp != null) {
            component = comp;
            return true;
        }

        component = null;
        return false;
    }

    [Pure, NotNull]
    public T CINN<T>() where T : ComponentInfo
    {
        var comp = elements.OfType<T>().First();

        if (comp == null) {
            throw new NullReferenceException($"Component {typeof(T)} not found for object {name}, {basefilename}.");
        }
        
        return comp;
    }

    [Pure, NotNull, ItemNotNull]
    public IEnumerable<T> CIs<T>() where T : ComponentInfo {
        // Lazy query, so it reflects later additions each time it is enumerated; it may be empty
        // but is never null.
        return elements.Select(ci => ci as T).Where(e => e != null);
    }

    public virtual void PostInit() {
        if (CIs<LocalizationInfo>() == null) throw new NullReferenceException("temp");
        foreach (LocalizationInfo loci in CIs<LocalizationInfo>()) {
            localizationRepo.ParseLocalizationInfo(loci, null);
        }

        foreach (var recipieInfo in CIs<WorkshopRecipeInfo>()) {
            if (!recipieInfo.ReplaceExistingRecipe) recipieRepository.Add(recipieInfo);
        }

        foreach (var eci in CIs<EnemyCampInfo>()) {
            enemyCampRepo.Add(eci);
        }
    }

    public void Init([NotNull] List<ComponentInfo> _components) {
        // Null entries are dropped before appending, and existing elements are kept.
        elements.AddRange(_components.NotNull());
        PostInit();
        // This line is required for the debug system to work over whole objects rather than compenents.
        foreach (var ci in elements) { ci.name = name; };
    }

    public bool IsOfType([CanBeNull] GameObject go) {
        // InfoCollection defines no == operator, so this compares the object's meta type with this
        // exact instance by reference.
        return go != null && go.Meta().type == this;
    }

    public void OnBeforeSerialize() {
        if (elements == null) return;

        // Example: elements [ItemInfo, LocalizationInfo] give _types ["ItemInfo",
        // "LocalizationInfo"] and two JSON strings at matching indices; only the short type name
        // is stored for Type.GetType on load.
        _types = elements.Select(e => e.GetType().Name).ToList();
        _content = elements.Select(JsonUtility.ToJson).ToList();
    }

    public void OnAfterDeserialize() {
        if (_content != null && _types != null) {
            // The list is replaced, so elements added before deserialization are discarded.
            this.elements = new List<ComponentInfo>();
            for (int i = 0; i < _content.NN("?").Count; i++) {
                try {
                    var t = Type.GetType(_types.NN("?")[i].NN("?"));

                    if (t == null) throw new ArgumentNullException("No type for " + _types.NN("?")[i]);

                    var o = JsonUtility.FromJson(_content.NN("?")[i].NN("?"), t);

                    if (o == null) throw new ArgumentNullException($"e==null for {t}");

                    var c = o as ComponentInfo;

                    if (c == null) throw new ArgumentNullException($"e2==null for {t} != {o.GetType()}");

                    this.elements.Add(c);
                } catch (Exception e) {
                    // A bad entry is logged and skipped, so the rebuilt list can be shorter than
                    // _content while the other entries still load.
                    Debug.LogError(e);
                }
            }
        } else { Debug.LogError("Serialization info missing for InfoCollection"); }
    }
}
