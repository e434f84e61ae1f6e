/*
 * Enumerations and one callback delegate shared by the add-in management code. Every enum member
 * has an explicit value, so stored or compared numbers stay fixed even if members are reordered.
 */
namespace AddinManagement
{
  public enum SampleState
  {
    Unknown = 0,
    Idle = 1,
    Ready = 2,
    Busy = 3,
    Waiting = 4,
    Cancelled = 5,
    Finished = 6
  }

  internal enum SampleVisibility
  {
    None = 0,
    Pending = 1,
    Complete = 2
  }

  internal delegate void ItemCallback(LicenseManager manager, ComponentInstallEventArgs args);

  internal enum SampleKind
  {
    Default = 0,
    Custom = 1,
    Secondary = 2,
    Extra = 3,
    Legacy = 4
  }

  internal enum ResourceKind
  {
    Primary = 0,
    Secondary = 1,
    Tertiary = 2
  }

  public enum InstallStatus
  {
    Missing = 0,
    Present = 1,
    Invalid = 2
  }

  internal enum ProjectKind
  {
    Zero = 0,
    One = 1,
    Two = 2,
    Three = 3,
    Four = 4,
    Five = 5,
    Six = 6
  }

  public enum LicenseLevel
  {
    None = 0,
    /// <summary>
    /// Standard is 10 rather than 1, so the values are not a dense range and code must not assume
    /// that they are.
    /// </summary>
    Standard = 10
  }
}
