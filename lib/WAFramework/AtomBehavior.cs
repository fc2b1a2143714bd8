namespace WAFramework
{
    /// <summary>
    /// How an atom is shown to the user: given by the host for each semantic path.
    /// </summary>
    public class AtomBehavior
    {
        public bool IsAvailable { get; set; }

        public bool IsCollapsable { get; set; }

        public bool IsVisible { get; set; }
    }
}
