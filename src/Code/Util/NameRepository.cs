/*
 * Loads name lists from a tab-separated text resource at injection and serves them by category.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

[Bind(Bind.From.New, Bind.As.Single, false)]
public class NameRepository {
    [NotNull]
    private readonly Dictionary<string, List<string>> NameLists = new Dictionary<string, List<string>>();

    [Inject]
    private void Init() {
        TextAsset ta = (TextAsset) Resources.Load("backerdata/nametable", typeof(TextAsset));
        if (ta == null) throw new NullReferenceException("Backerdata could not be read");
        if(ta.text != null)
            foreach (string line in ta.text.Split('\n').Skip(1)) {
                string[] split = line.Split('\t');
                if (split.Length >= 4) {
                    string type = split[2].NN("?").ToLower();
                    string name = split[3];
                    if(!NameLists.ContainsKey(type)) NameLists.Add(type, new List<string>());
                    NameLists[type].NN("?").Add(name);
                }
            }

        Debug.Log($"{NameLists.Values.Sum(e => e.Count)} backer names read from file for {NameLists.Keys.Cat(", ")}.");
    }

    [CanBeNull]
    public List<string> NamesFor([NotNull] string typeName) => NameLists.ContainsKey(typeName.ToLower()) ? NameLists[typeName.ToLower()] : null;
}
