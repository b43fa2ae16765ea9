/*
 * Mutable slot for the one pending page turn. CloudService locks on the container while swapping
 * its value.
 */
namespace Fennovan.JalsaVel.SyncAndAnalytics
{
    public class PageTurnParametersContainer
    {
        public PageTurnParameters PageTurnParameters { get; set; }

        public PageTurnParametersContainer()
        {
            this.PageTurnParameters = null;
        }
    }
}
