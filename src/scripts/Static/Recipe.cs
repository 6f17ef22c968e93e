/*
 * Describes a crafting recipe as input and output object types plus a build time, and keeps it
 * serializable by storing the types as name arrays. OnBeforeSerialize writes the names from the
 * live arrays. OnAfterDeserialize injects the repository first so it can turn those names back
 * into types.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Serializable]
public class Recipe : ISerializationCallbackReceiver
{
    [NonSerialized]
    [NotNull]
    [ItemNotNull]
    public ObjectType[] inputs;

    [NonSerialized]
    [NotNull]
    [ItemNotNull]
    public ObjectType[] outputs;


    [SerializeField]
    public int buildtime;

    [Inject]
    [NotNull]
    private ObjectTypeRepo objectTypeRepo;

    [SerializeField]
    [ItemNotNull]
    private string[] _outputs;

    [SerializeField]
    [ItemNotNull]
    private string[] _inputs;

    public Recipe(
        [NotNull] ObjectType[] inputs,
        [NotNull] ObjectType[] outputs,
        int buildtime
    )
    {
        this.inputs = inputs ?? throw new ArgumentNullException(nameof(inputs));
        this.outputs = outputs ?? throw new ArgumentNullException(nameof(outputs));
        // An empty outputs array is rejected as well as a null one.
        if (!outputs.Any()) throw new ArgumentNullException("No outputs specified.");
        this.buildtime = buildtime;
        InjectionChecker.CheckInjection(this, "");
    }

    public override string ToString()
    {
        if (inputs == null) return "?inputs";
        if (outputs == null) return "?outputs";
        // Names are joined with commas, so two wood inputs and one plank output give
        // wood,wood=>plank.
        return string.Join(",", inputs.Select(i => i.name)) + "=>" + string.Join(",", outputs.Select(i => i.name));
    }

    [NotNull]
    public string GetOutputString(bool showInputs = false)
    {
        if (outputs == null) return "";
        // Input names are wrapped in # and deduplicated, so inputs [wood, wood, stone] become
        // #wood##stone#.
        var inputStr = inputs.Any()
            ? string.Join("", inputs.Select(i => "#" + i.name + "#").Distinct())
            : "";

        var firstType = outputs.FirstOrDefault();
        if (firstType == null) return "[no output]";
        // Only the first output type is named. Outputs [plank, plank, sawdust] give 2x plus its
        // localized name, with ... appended because one further output is not shown.
        var count = outputs.Count(e => e == firstType);
        var str = firstType.localizedName;
        if (count > 1) str = $"{count}x{str}";
        if (outputs.Length > count) str += "...";

        if (inputStr != "" && showInputs) return str + " (" + inputStr + ")";
        return str;
    }

    public void OnBeforeSerialize()
    {
        if (outputs != null)
            _outputs = outputs.Select(i => i.name).NotNull().ToArray();
        if (inputs != null)
            _inputs = inputs.Select(i => i.name).NotNull().ToArray();
    }

    public void OnAfterDeserialize()
    {
        // objectTypeRepo is an injected field, so this.Inject() has to come before the name
        // lookups below; any name that resolves to null makes deserialization throw.
        this.Inject();
        if (_outputs != null)
        {
            outputs = _outputs.Select(objectTypeRepo.Get).ToArray();
            foreach (var type in outputs)
            {
                if (type == null) throw new NullReferenceException("Output is null.");
            }
        }

        if (_inputs != null)
        {
            inputs = _inputs.Select(objectTypeRepo.Get).ToArray();
            foreach (var type in inputs)
            {
                if (type == null) throw new NullReferenceException("Input is null.");
            }
        }
    }
}
