/*
 * Completes once the static ToolTipShower.helpTooltipUsed flag is set.
 */
namespace Objectives{
    public class ObjShowHelpTooltip : AbstractObjective{
        public override bool Done(){
            return ToolTipShower.helpTooltipUsed;
        }
    }
}
