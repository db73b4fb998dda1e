namespace JalsaVo.Licensing;

/// <summary>Status aktivasi aplikasi.</summary>
public enum LicenseStatus { NeedsActivation, Activated }
