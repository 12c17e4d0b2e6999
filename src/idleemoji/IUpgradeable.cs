namespace idleemoji
{
    /// <summary>
    /// What the slots spin for: a ball or the tap power.
    /// </summary>
    public interface IUpgradeable
    {
        double spinPrice { get; }
        int freeSpins { get; }
        void AddFreeSpin(int amount);
        void SpinAdd();
        void Upgrade(int up);
        void AddSpeed();
        void AddSize();
        void AddPower();
    }
}
