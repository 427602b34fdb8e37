/*
 * A preset record as PresetParser fills it from one child of a page's PRESVALS element.
 */
namespace AIMAPI.Classes.Data
{
    public class Preset : Base
    {
        public int Pairs = 0;
        public int ProblemPairs = 0;
        public ActiveType Active = ActiveType.None;
        public int RXCount = 0;
        public ViewType ViewButton = ViewType.Disabled;
        public ViewType SharedButton = ViewType.Disabled;
        public ViewType ExclusiveButton = ViewType.Disabled;
        public ViewType ControlButton = ViewType.Disabled;
    }
}
