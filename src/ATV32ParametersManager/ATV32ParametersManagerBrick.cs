using ParametersManager.Architecture;

namespace ATV32ParametersManager
{
    /// <summary>
    /// The drive device's parameters manager: the consistency rules can be switched off around
    /// writes that change many values at once.
    /// </summary>
    public class ATV32ParametersManagerBrick : ParametersManagerBrick, IATV32ParametersManagerPort
    {
        public void DisableConsistency()
        {
            ConsistencyEnabled = false;
        }

        public void EnableConsistency()
        {
            ConsistencyEnabled = true;
        }
    }
}
