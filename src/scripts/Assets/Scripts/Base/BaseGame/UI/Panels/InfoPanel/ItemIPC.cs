/*
 * Shows a selected item's logistics state as an icon-and-text button whose content is pulled again
 * every second and on each new info panel selection. Initialize stores the item, and UpdateUI
 * builds the widget once, passing GetText and GetIcon as callbacks. Both callbacks check the same
 * cases in the same order: first an activated logistics job carrying the item, then
 * item.Available(), and otherwise a reservation.
 */
using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/**
 * When item in InfoPanel is selected,
 * it will show whether the item is transported, available or reserved
 */
public class ItemIPC : AbstractIPC
{
        [CanBeNull] private GameObject item;
        [NotNull]
        [Inject]
        private Signal.InfoPanelNewSelection selectionChanged;

        [NotNull]
        [Inject]
        private IconParser iconParser;

        [NotNull]
        [Inject]
        private LogisticsJobManager logisticsJobManager;

        public override void Initialize(object o)
        {
                // The as cast leaves item null when o is not a GameObject, and both callbacks then
                // fall back to empty output.
                item = o as GameObject;
        }

        public override void UpdateUI()
        {
                uiRepo.ButtonLabelIcon(base.gameObject)
                   .UIText(GetText, everySecond, selectionChanged)
                   .UIIconTex(GetIcon, everySecond, selectionChanged)
                   .UITextEnableWrapping()
                   .UIOverrideHeight(40);
        }

        [CanBeNull]
        private Texture GetIcon()
        {
                // Unity's overloaded equality makes this true once the component is destroyed,
                // since the periodic refresh can still call the callback after that.
                if (this == null) return IconTextureBuffer.Get("Empty");
                if (item == null) return IconTextureBuffer.Get("Empty");
                // Scans all activated jobs on each refresh. The icon is Logistics when the item is
                // transported, Sleep when it is available, and Right otherwise.
                return logisticsJobManager.ActivatedJobs.FirstOrDefault(j => j.item == item) != null
                                ? IconTextureBuffer.Get("Logistics")
                                : item.Available()
                                      ? IconTextureBuffer.Get("Sleep")
                                      : IconTextureBuffer.Get("Right");
        }

        [CanBeNull]
        private string GetText()
        {
                if (this == null || item == null) return null;
                var job = logisticsJobManager.ActivatedJobs.FirstOrDefault(j => j.item == item);
                // A job with no elements, or whose last segment has no destination, falls through
                // to the availability and reservation checks.
                if (job != null && job.elements.Any())
                {
                        var lastSegment = job.elements.Last();
                        if (lastSegment != null && lastSegment.to != null) return iconParser.Parse(localization.Get("UI.ItemState.TransportedTo", lastSegment.to.GetName()));
                }
                if (item.Available()) return localization.Get("UI.ItemState.Available");

                // The reserver may be a GameObject or a component, and both resolve to the owning
                // object's localized type name. Anything else gives the generic Reserved text.
                var reservedBy     = ReservedResources.ReservedBy(item);
                var reservedByGO   = reservedBy as GameObject;
                var reservedByComp = reservedBy as MonoBehaviour;

                if (reservedByGO != null) return localization.Get("UI.ItemState.ReservedBy", reservedByGO.GetObjectType().localizedName);
                if (reservedByComp != null)
                {
                        var go = reservedByComp.gameObject;
                        if (go != null) return localization.Get("UI.ItemState.ReservedBy", go.GetObjectType().localizedName);
                }

                return localization.Get("UI.ItemState.Reserved");
        }
}
