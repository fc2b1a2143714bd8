namespace Telemetry
{
    /// <summary>
    /// A context menu whose items ControlsManagement already records.
    /// </summary>
    public class ContextMenuInfo
    {
        public string Id { get; set; }
        public string Parent { get; set; }
        public bool DeleteAtSave { get; set; }
    }
}
