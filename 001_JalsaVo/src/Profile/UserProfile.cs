using System.Text.Json.Serialization;
using JalsaVo.Licensing;

namespace JalsaVo.Profile;

/// <summary>
/// The user's professional details, edited in <see cref="ProfileDialog"/>, printed on every report
/// and saved by <see cref="ProfileStore"/> as JSON, bound to the licence key it was saved under.
/// </summary>
public sealed class UserProfile
{
    public string Username { get; set; } = "";
    public string FullName { get; set; } = "";
    public string JobTitle { get; set; } = "";
    public string OfficeName { get; set; } = "";
    public string Phone { get; set; } = "";
    public string Email { get; set; } = "";
    public string Website { get; set; } = "";
    public string City { get; set; } = "";
    public string Country { get; set; } = "";
    public string Address { get; set; } = "";
    public string SyndicateNo { get; set; } = "";
    public string TaxNumber { get; set; } = "";

    /// <summary>The licence key the profile was saved under; empty until it is saved.</summary>
    public string BoundKey { get; set; } = "";

    /// <summary>The dialog's four required fields are filled.</summary>
    [JsonIgnore]
    public bool IsComplete =>
        !string.IsNullOrWhiteSpace(Username) && !string.IsNullOrWhiteSpace(FullName)
        && !string.IsNullOrWhiteSpace(Phone) && !string.IsNullOrWhiteSpace(Email);

    /// <summary>The author reports print: the full name, else the office, else the product name.</summary>
    [JsonIgnore]
    public string ReportTitle =>
        !string.IsNullOrWhiteSpace(FullName) ? FullName
        : !string.IsNullOrWhiteSpace(OfficeName) ? OfficeName
        : AppInfo.ProductName;
}
