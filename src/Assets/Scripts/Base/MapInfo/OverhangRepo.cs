/*
 * Collects overhang rules declared on object types and turns them into OverhangInfo entries. The
 * constructor parses text only; type names are resolved lazily on the first GetInfos call, and the
 * result is cached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

[Bind(Bind.From.New, Bind.As.Single, true)]
public class OverhangRepo
{
    List<OverhangInfo> infos;

    [NotNull]
    ObjectTypeRepo objectTypeRepo;

    /// <summary>
    /// Each entry is {from name, to name, owning object type name}, kept unresolved until GetInfos.
    /// </summary>
    [NotNull]
    List<string[]> intern = new List<string[]>();

    [Inject]
    public OverhangRepo([NotNull] ObjectTypeRepo _objectTypeRepo)
    {
        objectTypeRepo = _objectTypeRepo;
        foreach(ObjectType ot in objectTypeRepo.All.Where(ot => ot != null))
        {
            if(!string.IsNullOrEmpty(ot.modelInfo.Overhang))
            {
                foreach(string s in ot.modelInfo.Overhang.CommaSplit())
                {
                    // Each comma-separated item must have the form from=to; "grass=water" on type
                    // X gives {"grass", "water", "X"}. Whitespace is trimmed later, in GetInfos.
                    intern.Add(new[] {s.Split('=')[0], s.Split('=')[1], ot.name});
                }
            }
        }
    }

    [NotNull]
    public List<OverhangInfo> GetInfos()
    {
        // Built once; later changes to object types are not reflected.
        if(infos == null)
        {
            infos = new List<OverhangInfo>();
            foreach(string[] strings in intern)
            {
                if(strings[0] == null || strings[1] == null || strings[2] == null)
                    throw new ArgumentException("Invalid info set for overhang.");
                infos.Add(new OverhangInfo
                {
                    from = objectTypeRepo.Get(strings[0].Trim()).tileInfo,
                    to = objectTypeRepo.Get(strings[1].Trim()).tileInfo,
                    type = objectTypeRepo.Get(strings[2].Trim())
                });
            }
        }

        return infos;
    }
}
