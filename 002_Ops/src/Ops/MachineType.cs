namespace Ops
{
    /// <summary>
    /// Kind of machine the product runs on, as VirtualizationInfo detects it
    /// </summary>
    public enum MachineType
    {
        Real,
        Error,
        Hypervisor,
        Microsoft,
        VMWare,
        VirtualBox,
        XenHMV,
        KVM
    }
}
