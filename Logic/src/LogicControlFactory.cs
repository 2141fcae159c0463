/*
 * Hands out one shared ILogicControl, building a LogicControl lazily on the first request.
 */
using seltaRenInterface.Logic;

namespace Logic
{
    public static class LogicControlFactory
    {
        private static ILogicControl logicControl;

        public static ILogicControl GetLogicControl()
        {
            // Later calls skip creation and reuse that first instance.
            if (logicControl == null)
            {
                logicControl = new LogicControl();
            }

            return logicControl;
        }
    }
}
