/*
 * Counts buildings of the configured object type through the tag repository. The description is
 * prefixed with that type's localized text and, when the type has a category, with its icon and
 * localized category name.
 */
using JetBrains.Annotations;
using System.Linq;
using Zenject;

namespace Objectives {
    public class ObjConstruct : AbstractCountingObjective {
        [Inject, NotNull]
        TagRepo tagRepo;
        
        [Inject, NotNull]
        BuildingCategoryRepo buildingCategoryRepo;

        public override int Current() {
            return tagRepo.CountBuildings(objectTypeRepo.Get(info.ObjectType.NN("?")));
        }

        public override string DescGen() {
            var ot = objectTypeRepo.Get(info.ObjectType.NN("?"));
            var catname = ot.Category();

            if(catname != null) {
                var ln = localization.Get("BuildingType." + catname);
                var catinfo = buildingCategoryRepo.Categories.FirstOrDefault(c => c.CategoryName == catname);
                var ic = catinfo != null ? "#" + catinfo.Icon + "#" : "";
                // additionalString is a base-class field set before base.DescGen() runs; when no
                // category entry matches the name, ic is empty and the string starts with a space.
                additionalString = ic + " " + ln;
            }
            return ot.localizedDesc + "\n" + base.DescGen();
        }
    }
}
