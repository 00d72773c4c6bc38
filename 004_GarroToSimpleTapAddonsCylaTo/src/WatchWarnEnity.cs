/*
 * Holds a link together with a flag that says whether it is active.
 */
namespace GarroTo.SimpleTapAddons.CylaTo
{
    public class WatchWarnEnity
    {

        public string url { get; set; }
        public bool isActive { get; set; }



        public WatchWarnEnity()
        {
            
        }

    }
}
