namespace ActivationClientLibrary
{
    /// <summary>
    /// Operation whose result the result page shows.
    /// </summary>
    public enum OperationType
    {
        Activation,
        Deactivation,
        Trial
    }
}
