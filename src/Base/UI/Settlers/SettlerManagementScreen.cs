/*
 * Shows the player faction's colonists, robots excluded, ten to a page, ordered by a sort key that
 * can be swapped. The sorted list is cached and rebuilt when the taming state changes or a new
 * sort key is set. CreateUI registers with the page controller and builds a header and one line
 * per slot. Each page change fires a signal, and the slot lines then fetch their colonist through
 * GetActor by slot index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Signal;
using UnityEngine;
using Zenject;

[Bind(Bind.From.ComponentInHierarchy, Bind.As.Single, true)]
public class SettlerManagementScreen : ModalPanel, IPageSelectionClient
{
    /// <summary>
    /// Sets both the page size and the number of line rows that CreateUI builds.
    /// </summary>
    private readonly int SettlersPerPage = 10;

    public GameObject HeadPanel;
    public GameObject SettlerPanel;
    public GameObject Line1;
    public GameObject Line2;

    [NotNull] public Func<ActorCC, object> sortFunction = GetName;

    [NotNull] public PageSelectionController pageSelectionController;

    [Inject, NotNull] private SettlerLineCreator lineCreator;
    [Inject, NotNull] private SettlerHeadCreator headCreator;

    [Inject, NotNull] private ColonistManagementPageChanged pageChanged;

    [Inject, NotNull] private TamingStateChanged tamingStateChanged;

    [Inject, NotNull] private FactionUtil factionUtil;

    public override string ButtonID => "SettlerMenu";

    [CanBeNull]
    private static object GetName([CanBeNull] ActorCC a) { return a.Real()?.Meta().givenname; }

    /// <summary>
    /// Stays null until first needed, then GetSortedColonists fills it lazily.
    /// </summary>
    [CanBeNull] private List<ActorCC> sortedColonists;


    [Inject]
    private void Init([NotNull] ObjectTypeRepo objectTypeRepo) {
        // Only rebuilds the cache and fires no page signal, so rows show the new list on the next
        // UpdateUI or page change.
        this.tamingStateChanged.Listen(this.UpdateColonistList);

        if (this.gameObject.GetComponent<RectTransform>() == null) throw new NullReferenceException("t");
    }

    internal void SetSortFunction([NotNull] Func<ActorCC, object> newSortFunction) {
        if (newSortFunction == null) throw new ArgumentNullException(nameof(newSortFunction));
        
        this.sortFunction = newSortFunction;
        
        // Rebuilds the cache before the page reset, so page 0 and the fired signal both use the
        // new order.
        this.UpdateColonistList();
        
        if (this.pageSelectionController == null) throw new NullReferenceException(nameof(pageSelectionController));

        this.pageSelectionController.SetPage(0);
        
        this.pageChanged.Fire();
    }

    private void UpdateColonistList() {
        // ToList takes a snapshot, so later faction changes are not seen until this runs again.
        this.sortedColonists = this.factionUtil
            .All(Faction.Player)
            .NotNull<ActorCC>()
            .Where(NotRobot)
            .OrderBy(this.sortFunction)
            .ToList();
    }

    [NotNull]
    private List<ActorCC> GetSortedColonists() {
        if (this.sortedColonists == null) this.UpdateColonistList();
        if (this.sortedColonists == null) throw new NullReferenceException(nameof(sortedColonists));

        return this.sortedColonists;
    }

    private static bool NotRobot([NotNull] ActorCC arg) {
        if (arg == null) throw new ArgumentNullException(nameof(arg));

        return !arg.gameObject.HasComponent<RobotCC>();
    }

    int IPageSelectionClient.NumberOfPages() {
        // For example, 23 colonists gives 2.3, which rounds up to 3 pages, and 0 colonists gives 0
        // pages.
        return Mathf.CeilToInt((float) this.GetSortedColonists().Count / (float) this.SettlersPerPage);
    }

    [NotNull]
    private IEnumerable<ActorCC> ToShow(int page) {
        // This clamps the slice to what is left: with 23 colonists, page 2 gives min(10, 23 - 20)
        // = 3.
        int count = Mathf.Min(this.SettlersPerPage, Mathf.Max(0, this.GetSortedColonists().Count - page * this.SettlersPerPage));

        try {
            return this.GetSortedColonists()
                .GetRange(page * this.SettlersPerPage, count);
        }
        catch (Exception) {
            // Logs the inputs of the slice, then rethrows the original exception unchanged.
            Debug.Log($"page = {page}");
            Debug.Log($"SortedColonists().Count = {this.GetSortedColonists().Count}");
            Debug.Log($"count = {count}");
            Debug.Log($"SettlersPerPage = {this.SettlersPerPage}");
            throw;
        }
    }

    public void CreateUI() {
        this.pageSelectionController.NN("?").Register(this);

        this.headCreator.CreateLine(this.HeadPanel.RealTransform().NN("?"), this);

        this.SettlerPanel.NN("?").ClearChildren();

        // Always builds the full page of rows, whatever the colonist count; each row's index is
        // later passed to GetActor.
        for (int i = 0; i < this.SettlersPerPage; i++)
            this.lineCreator.CreateLine(this.SettlerPanel.RealTransform().NN("?"), i);

        this.pageChanged.Fire();
    }

    public override void UpdateUI() {
        IPageSelectionClient client = this;
        PageSelectionController controller = this.pageSelectionController.NN("?");

        int currentPage = controller.CurrentPage;

        client.ShowPage(currentPage);
    }

    void IPageSelectionClient.ShowPage(int page) {
        this.pageChanged.Fire();
    }


    [CanBeNull]
    public ActorCC GetActor(int i) {
        // Rebuilds the page slice on every call, so row i on page 2 maps to overall index 20 + i.
        ActorCC[] enumerable = this.ToShow(this.pageSelectionController.CurrentPage)
            .ToArray();

        return enumerable.SafeGetByIndex(i);
    }
}
