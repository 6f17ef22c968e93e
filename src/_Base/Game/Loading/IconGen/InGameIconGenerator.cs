using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

[Bind(Bind.From.PrefabInstance, Bind.As.Single, true, "iconGenerator/iconGenerator", null, Bind.SceneAll, true)]
public class InGameIconGenerator : MonoBehaviour
{
    [Inject]
    [NotNull]
    ObjectTypeRepo objectTypeRepo;

    [Inject]
    [NotNull]
    VoxelInitializer voxTemplateApplier;

    [Inject]
    [NotNull]
    PathLibrary pathLibrary;

    [Inject]
    [NotNull]
    NextFrameManager5 nextFrameManager5;

    [Inject]
    [NotNull]
    SpriteSheetUpdater spriteSheetUpdater;

    [Inject]
    [NotNull]
    Signal.LoadingPhaseChanged loadingPhaseChanged;

    [Inject]
    [NotNull]
    Localization localization;

    [InjectOptional]
    DayNight daynight;

    [NotNull]
    readonly List<IconQueueItem> templatesToDo = new List<IconQueueItem>();

    IconQueueItem currentToDo;

    [NotNull]
    readonly List<InGameIconGeneratorHide> toHide = new List<InGameIconGeneratorHide>();

    bool _finished;

    DateTime minimumDate = new DateTime(2019, 8, 23);

    float totalCount;


    private void Start()
    {
        renderTexture = new RenderTexture(size, size, 24, RenderTextureFormat.ARGB32);
        renderTexture.antiAliasing = 4;
        renderTexture.autoGenerateMips = true;
        renderTexture.useMipMap = true;
        renderTexture.filterMode = FilterMode.Bilinear;

        iconCamera = gameObject.GetComponentNotNull<Camera>();
        iconCamera.aspect = 1;
        iconCamera.targetTexture = renderTexture;
        iconCamera.enabled = false;


        if (daynight != null)
        {
            daynight.adjustday = false;
            daynight.time = 0.3f;
        }
    }

    private void Update()
    {
        if (templatesToDo.Any() && currentToDo == null)
        {
            var fraction = Mathf.RoundToInt(100 * (totalCount - templatesToDo.Count) / totalCount);
            loadingPhaseChanged.Fire(localization.Get("LoadingPhase.IconGeneration", fraction.ToString()));
            currentToDo = templatesToDo[0];
            templatesToDo.RemoveAt(0);
            Execute();
        }
        else if (currentToDo == null && initialised)
        {
            nextFrameManager5.Register(Finish);
        }
    }

    public bool Finished()
    {
        return _finished;
    }

    void Finish()
    {
        if (!_finished)
        {
            foreach (var inGameIconGeneratorHide in toHide)
            {
#if DEBUG
                if (inGameIconGeneratorHide == null)
                {
                    throw new NullReferenceException(nameof(inGameIconGeneratorHide));
                }
#endif

                inGameIconGeneratorHide.gameObject.SetActive(true);
            }

#if DEBUG
            if (this == null)
            {
                throw new NullReferenceException("this");
            }
#endif

            Destroy(gameObject);
            spriteSheetUpdater.Update();

            _finished = true;
        }
    }


    public void Initialize()
    {
        templatesToDo.Clear();
        currentToDo = null;

        if (initialised)
        {
            return;
        }

        QueueItems();

        totalCount = templatesToDo.Count;

        if (totalCount > 0)
        {
            toHide.AddRange(FindObjectsOfType<InGameIconGeneratorHide>().NN());

            foreach (var inGameIconGeneratorHide in toHide)
            {
                inGameIconGeneratorHide.gameObject.SetActive(false);
            }
        }


        Debug.Log($"Generating Icons for {templatesToDo.Count} variations.");
        initialised = true;
    }

    void QueueItems()
    {
        var models = objectTypeRepo.All.Where(ot => ot.NeedsIcon);

        foreach (var type in models)
        {
            var amount = type.modelInfo.IconsForAllVariations ? 99 : 1;

            foreach (var voxTemplate in type.modelInfo.Prefabs.Take(amount))
            {
                var cachefilename = pathLibrary.GetCachedIconName(type, type.modelInfo.Prefabs.IndexOf(voxTemplate));
                if (File.Exists(cachefilename) && File.GetLastWriteTime(cachefilename) > minimumDate)
                {
                    LoadFromFile(type, voxTemplate.Last().NN(), cachefilename);
                }
                else
                {
                    templatesToDo.Add(
                        new IconQueueItem(type, voxTemplate[type.modelInfo.indexOfFullVariation(voxTemplate)].NN(),
                            cachefilename));
                }
            }
        }
    }

    const int size = 64;

    bool initialised;

    RenderTexture renderTexture;

    void Execute()
    {
        if (currentobject != null)
        {
            Destroy(currentobject);
        }

        if (currentToDo == null)
        {
            return;
        }

        currentobject = voxTemplateApplier.Instantiate(currentToDo.template);
#if DEBUG
        if (currentobject == null)
        {
            throw new NullReferenceException(nameof(currentobject));
        }
#endif

        var currentobjectTransform = currentobject.transform;
#if DEBUG
        if (currentobjectTransform == null)
        {
            throw new ArgumentNullException(nameof(currentobjectTransform));
        }
#endif
        currentobjectTransform.localRotation = Quaternion.Euler(0, 90, 0);

        var meshBound = currentobject.GetComponentNotNull<MeshRenderer>().bounds;

        var position = -0.2f - 0.6f * meshBound.extents.y;

        if (currentToDo.type.tileInfo != null)
        {
            position -= 1.25f + currentToDo.type.tileInfo.ChildHeight;
        }

        currentobjectTransform.localPosition = new Vector3(-100, position, -100);

        var scale = Mathf.Max(meshBound.extents.x, meshBound.extents.y * 0.65f, meshBound.extents.z, 0.3f);
        var increase = 1.1f / Mathf.Pow(scale, 0.95f);
        currentobjectTransform.localScale = Vector3.one * increase;

#if DEBUG
        if (iconCamera == null)
        {
            throw new NullReferenceException(nameof(iconCamera));
        }
#endif
        iconCamera.enabled = true;
    }

    GameObject currentobject;

    Camera iconCamera;

    class IconQueueItem
    {
        [NotNull] public readonly VoxTemplate template;
        [NotNull] public readonly ObjectType type;
        [NotNull] public readonly string cachefilename;

        public IconQueueItem([NotNull] ObjectType type, [NotNull] VoxTemplate template, [NotNull] string cachefilename)
        {
            this.template = template;
            this.cachefilename = cachefilename;
            this.type = type;
        }
    }

    private void OnPostRender()
    {
        if (currentToDo != null)
        {
            RenderTexture.active = renderTexture;
            var imageOverview = new Texture2D(size, size, TextureFormat.ARGB32, true)
            {
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear,
                name = $"gen {currentToDo.type.name}"
            };
            imageOverview.ReadPixels(new Rect(0, 0, size, size), 0, 0);

            imageOverview.Apply(true, false);

            var p = imageOverview.GetPixels32();
#if DEBUG
            if (p == null)
            {
                throw new NullReferenceException(nameof(p));
            }
#endif

            for (var i = 0; i < p.Length; i++)
            {
                p[i] = Convert(p[i]);
            }

            imageOverview.SetPixels32(p);
            imageOverview.Apply(true, false);

            // The icon belongs to the last model of its variation, where a cached icon goes and where it is read.
            var variation = currentToDo.type.modelInfo.Prefabs.FirstOrDefault(p => p.Contains(currentToDo.template));
            Assign(currentToDo.type, variation?.Last() ?? currentToDo.template, imageOverview);
            TextureImporterExporter.Save(currentToDo.cachefilename, imageOverview);

#if DEBUG
            if (iconCamera == null)
            {
                throw new NullReferenceException(nameof(iconCamera));
            }
#endif
            iconCamera.enabled = false;

            currentToDo = null;
        }
    }

    static Color32 Convert(Color32 c)
    {
        c.r = (byte)Mathf.Clamp((-30 + 1.25f * c.r), 0, 255);
        c.g = (byte)Mathf.Clamp((-30 + 1.25f * c.g), 0, 255);
        c.b = (byte)Mathf.Clamp((-30 + 1.25f * c.b), 0, 255);

        return c;
    }

    static void Assign([NotNull] ObjectType type, [NotNull] VoxTemplate template, [NotNull] Texture2D icon)
    {
#if DEBUG
        if (icon == null)
        {
            throw new NullReferenceException(nameof(icon));
        }
#endif
        type.modelInfo.icon = icon;
        template.icon = icon;
    }

    public void LoadFromFile([NotNull] ObjectType type)
    {
        var template = type.modelInfo.Prefabs.First();

        if (template == null)
        {
            throw new NullReferenceException(nameof(template));
        }

        var cachefilename = pathLibrary.GetCachedIconName(type, type.modelInfo.Prefabs.IndexOf(template));

        if (File.Exists(cachefilename))
        {
            LoadFromFile(type, template.Last().NN(nameof(template)), cachefilename);
        }
    }

    static void LoadFromFile([NotNull] ObjectType type, [NotNull] VoxTemplate template, [NotNull] string filename)
    {
        var tex = TextureImporterExporter.Load(filename);
        tex.name = type.name;
        Assign(type, template, tex);
    }
}
