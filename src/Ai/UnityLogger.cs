using UnityEngine;

namespace LORROTEC.FendeTia.Ai
{
    /// <summary>
    /// Implements ILogger with three methods whose bodies ignore the message, so nothing is
    /// written.
    /// </summary>
    public class UnityLogger : ILogger
    {
        public void Log(object message)
        {
        }

        public void Warn(object message)
        {
        }

        public void Error(object message)
        {
        }
    }
}
