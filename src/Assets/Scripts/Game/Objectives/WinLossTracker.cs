/*
 * Builds the objective panel under this component's GameObject. CreateUIForObjectiveGroup
 * instantiates a group prefab as a child, fills its IntroText and MainText children with localized
 * strings, and attaches an ObjectiveGroupUpdater. It then adds one objective prefab with an
 * ObjectiveUpdater for each objective, in list order. Last, it sets a ContentSizeFitter on this
 * object to preferred vertical size and adds a FitterRemover. Localization and the DiContainer
 * come from Zenject, so the component must be injected before any call.
 */
using System;
using JetBrains.Annotations;
using Objectives;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

// Zenject binds one instance, taken from the component in the hierarchy.
[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single)]
#pragma warning disable 649
public class WinLossTracker : MonoBehaviour {
    public GameObject prefabObjective;
    public GameObject prefabObjectiveGroup;

    [Inject, NotNull] Localization localization;
    [Inject, NotNull] DiContainer diContainer;

    public void CreateUIForObjectiveGroup([NotNull] ObjectiveGroup og) {
        var gogroup = CreateObjectiveGroupGameObject(og);
        if(gogroup == null) throw new NullReferenceException(nameof(gogroup));
        
        CreateUIForObjectives(og, gogroup);

        // Unity's equality makes this true once the component has been destroyed, so a destroyed
        // tracker throws instead of touching its GameObject.
        if(this == null) throw new NullReferenceException("this");
        if(gameObject == null) throw new NullReferenceException(nameof(gameObject));
        
        // Preferred-size vertical fit lets the panel height follow the content that was just
        // added.
        gameObject.AddSingleComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        gameObject.AddComponent<FitterRemover>();
    }

    GameObject CreateObjectiveGroupGameObject(ObjectiveGroup og) {
        if(og == null) throw new NullReferenceException(nameof(og));
        if(this == null) throw new NullReferenceException("this");
        if(gameObject == null) throw new NullReferenceException(nameof(gameObject));
        if(prefabObjectiveGroup == null) throw new NullReferenceException(nameof(prefabObjectiveGroup));
        // The group is parented to this transform, so its layout is under the fitter set up in
        // CreateUIForObjectiveGroup.
        var gogroup = Instantiate(prefabObjectiveGroup, gameObject.transform);
        if(gogroup == null) throw new NullReferenceException(nameof(gogroup));
        SetupStuff(og, gogroup);
        if(gogroup == null) throw new NullReferenceException("gogroup 2");
        gogroup.AddComponent<FitterRemover>();
        return gogroup;
    }

    void SetupStuff([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup) {
        SetupIntroText(og, gogroup);
        SetupMainText(og, gogroup);
        SetupUpdater(og, gogroup);
    }

    void SetupUpdater([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup) {
        // Created through the container so the updater gets its own injections before Init runs.
        var updater = diContainer.InstantiateComponent<ObjectiveGroupUpdater>(gogroup);
        updater.Init(og);
        updater.objectiveGroup = og;
    }

    void SetupMainText([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup) {
        if(gogroup == null) throw new ArgumentNullException(nameof(gogroup));
        // The prefab needs a child named "MainText" with a TextMeshProUGUI; its text is the
        // localized Description.
        gogroup.transform.NN("?").Find("MainText").NN("?").GetComponent<TextMeshProUGUI>().NN("?").text = localization.Get(og.info.Description);
    }

    void SetupIntroText([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup) {
        if(gogroup == null) throw new ArgumentNullException(nameof(gogroup));
        // The IntroText child is hidden when the group has no intro text, and filled only when it
        // has one.
        gogroup.transform.NN("?").Find("IntroText").NN("?").gameObject.SetActive(og.info.IntroText != null);
        if(og.info.IntroText != null) {
            gogroup.transform.NN("?").Find("IntroText").NN("?").GetComponent<TextMeshProUGUI>().NN("?").text = localization.Get(og.info.IntroText);
        }
    }

    void CreateUIForObjectives([NotNull] ObjectiveGroup og, [NotNull] GameObject gogroup) {
        if(gogroup == null) throw new ArgumentNullException(nameof(gogroup));
        foreach(var objective in og.objectives) {
            // Each objective gets its own child under the group object, in the order of
            // og.objectives.
            var go = Instantiate(prefabObjective, gogroup.transform);
            var updater = diContainer.InstantiateComponent<ObjectiveUpdater>(go);
            updater.Init(objective);
        }
    }
}
