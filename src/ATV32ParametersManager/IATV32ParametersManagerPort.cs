namespace ATV32ParametersManager
{
    /// <summary>
    /// What the system services ask of the drive device's parameters manager.
    /// </summary>
    public interface IATV32ParametersManagerPort
    {
        void DisableConsistency();

        void EnableConsistency();
    }
}
