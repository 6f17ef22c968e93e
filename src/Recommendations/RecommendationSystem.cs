/*
 * Builds the candidate recommendations once through dependency injection and serves the current
 * top choices. Init fills a buildings list and an items list. GetRecommendations recalculates
 * every entry at most about every 0.1 seconds. It then takes the four highest-priority buildable
 * entries from each list, merges them by priority, and raises progress while few results appear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using Zenject;

namespace Recommendations {
    
    [Bind(Bind.From.New, Bind.As.Single, true, null, null, Bind.SceneAll, false)]
    public class RecommendationSystem {
        [NotNull]
        private List<AbstractRecommendation> buildings = new List<AbstractRecommendation>();
        [NotNull]
        private List<AbstractRecommendation> items = new List<AbstractRecommendation>();
        [Inject, NotNull]
        private CampaignProgress campaignProgress;

        [Inject]
        private void Init([NotNull]DiContainer diContainer, [NotNull]ObjectTypeRepo objectTypeRepo) {
            // Buildings qualify when they have a recipe, are unlocked by the campaign tier, are
            // shown to the user and have a positive recommendation factor or base.
            foreach(var bt in objectTypeRepo.All.Where(t => t.recipeInfo != null && 
                                                           t.baseInfo.Tier <= campaignProgress.Tier && 
                                                           !t.baseInfo.InvisibleToUser &&
                                                           (t.recipeInfo.RecommendationFactor > 0f || t.recipeInfo.RecommendationBase > 0f))) 
                buildings.Add(diContainer.InstantiateParams<BuildingRecommendation>(bt));
            buildings.Add(diContainer.Instantiate<FarmRecommendation>());
     
            foreach(var bt in objectTypeRepo.All.Where(t => t.itemInfo != null && (t.itemInfo.RecommendationFactor > 0f || t.itemInfo.RecommendationBase > 0f))) 
                items.Add(diContainer.InstantiateParams<ItemRecommendation>(bt));

            items.Add(diContainer.Instantiate<UnloadRecommendation>());
            items.Add(diContainer.Instantiate<AttackRecommendation>());
            items.Add(diContainer.Instantiate<GeneralStorageRecommendation>());
        }
        
        private float lastUpdate;
        public float progress;

        [NotNull]
        public IEnumerable<AbstractRecommendation> GetRecommendations(bool user=false) {

            var updated = Math.Abs(UnityEngine.Time.time - lastUpdate) > 0.1f;
            if (updated) {
                lastUpdate = UnityEngine.Time.time;
                foreach (var b in buildings)
                    b.Calculate(progress);
                foreach (var b in items)
                    b.Calculate(progress);
            }
        
            var bs = buildings.Where(b => b != null && b.CanBuild() && (!user || b.VisibleToUser())).OrderByDescending(b => b.Priority()).Take(4);
            // Items are capped at four before the visibility filter below, so with user set a
            // hidden item still takes one of the four slots.
            var bi = items.Where(b => b != null && b.CanBuild()).OrderByDescending(b => b.Priority()).Take(4);
            var recOrdered = bs.Concat(bi).Where(b => b != null && (!user || b.VisibleToUser())).OrderByDescending(b => b.Priority());
        
            // The result is a deferred query, so Count and every later enumeration re-run CanBuild
            // and Priority. At 0.0025 per refresh, 400 sparse refreshes add 1.0 to progress.
            if (updated && recOrdered.Count() < 3) 
                progress += 0.0025f;
            return recOrdered;
        }
    }
}
