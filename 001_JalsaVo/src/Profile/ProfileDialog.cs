/*
 * Shows a modal WinUI dialog that edits the user's profile, starting from the values in
 * ProfileStore.Current, with four required fields and eight optional ones. The Check availability
 * button asks ProfileStore about the typed username without closing the dialog. On Save, the
 * handler checks three things in order: blank required fields, a loose email shape, then the
 * username rule. The first failure is shown in an InfoBar and the close is cancelled. Only after
 * all three pass does it await SaveAndPushAsync, and it keeps the dialog open if the server
 * rejects the details.
 */
using Microsoft.UI;
using Microsoft.UI.Text;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Media;
using System.Threading.Tasks;

namespace JalsaVo.Profile;

/// <summary>Username + professional-details dialog.</summary>
public static class ProfileDialog
{
    /// <returns><c>true</c> when the profile was saved.</returns>
    public static async Task<bool> ShowAsync(XamlRoot root, string? licenseKey, bool firstRun)
    {
        // The current profile only seeds the text boxes; on save a new UserProfile is built from
        // the boxes rather than this object being edited.
        var p = ProfileStore.Current;

        var username  = Field("Username", p.Username, "e.g. alex.morgan", required: true);
        var name      = Field("Full name", p.FullName, "The title of every report", required: true);
        var phone     = Field("Phone", p.Phone, "e.g. +20 10 1234 5678", required: true);
        var email     = Field("Email", p.Email, "you@example.com", required: true);
        var usernameHint = new TextBlock
        {
            Text = "Others add you to a project with this handle. Cannot be changed easily later.",
            FontSize = 11.5, TextWrapping = TextWrapping.Wrap,
            Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
        };
        var checkBtn = new Button { Content = "Check availability", Margin = new Thickness(0, 4, 0, 0) };
        // The button is disabled while the check is awaited so that repeated clicks cannot start
        // overlapping checks. The reply then replaces the hint's text and colours it green or red.
        checkBtn.Click += async (_, _) =>
        {
            checkBtn.IsEnabled = false;
            // A null licence key is sent as an empty string, the same as on save.
            var r = await ProfileStore.CheckUsernameAsync(username.Text, licenseKey ?? "");
            usernameHint.Text = r.Message;
            usernameHint.Foreground = new SolidColorBrush(r.Available ? Colors.SeaGreen : Colors.IndianRed);
            checkBtn.IsEnabled = true;
        };
        var title     = Field("Job title", p.JobTitle, "e.g. Electrical Engineer");
        var office    = Field("Office / company", p.OfficeName);
        var website   = Field("Website", p.Website);
        var city      = Field("City", p.City);
        var country   = Field("Country", p.Country);
        var address   = Field("Address", p.Address);
        var syndicate = Field("Syndicate / licence no.", p.SyndicateNo, "Shown on stamped reports");
        var tax       = Field("Tax number", p.TaxNumber, "For invoices");

        // Not closable by the user; once opened it stays visible, and each later failure
        // overwrites its message.
        var error = new InfoBar
        {
            Severity = InfoBarSeverity.Error, IsOpen = false, IsClosable = false,
            Title = "Missing details",
        };

        var panel = new StackPanel { Width = 460, Spacing = 12 };
        // The note about syncing through the licence key is added above everything else, and only
        // on first run.
        if (firstRun)
            panel.Children.Add(new TextBlock
            {
                Text = "Your details are saved with your licence key, so signing in on another device or app with the same key restores them automatically.",
                TextWrapping = TextWrapping.Wrap, Opacity = 0.75,
            });
        panel.Children.Add(error);
        panel.Children.Add(Section("Required"));
        panel.Children.Add(username);
        panel.Children.Add(usernameHint);
        panel.Children.Add(checkBtn);
        panel.Children.Add(name);
        panel.Children.Add(phone);
        panel.Children.Add(email);
        panel.Children.Add(Section("Optional"));
        panel.Children.Add(title);
        panel.Children.Add(office);
        panel.Children.Add(website);
        panel.Children.Add(city);
        panel.Children.Add(country);
        panel.Children.Add(address);
        panel.Children.Add(syndicate);
        panel.Children.Add(tax);

        // Both close labels lead to a non-Primary result, so skipping and cancelling both make
        // ShowAsync return false. Content taller than 520 scrolls.
        var dlg = new ContentDialog
        {
            XamlRoot = root,
            Title = firstRun ? "Welcome — tell us about you" : "Your details",
            PrimaryButtonText = "Save",
            CloseButtonText = firstRun ? "Skip for now" : "Cancel",
            DefaultButton = ContentDialogButton.Primary,
            Content = new ScrollViewer { Content = panel, MaxHeight = 520 },
            FlowDirection = FlowDirection.LeftToRight,
        };

        dlg.PrimaryButtonClick += async (_, args) =>
        {
            // Every blank required field is collected so one message names them all; for example,
            // an empty phone and email give "Fill in: Phone, Email.".
            var missing = new System.Collections.Generic.List<string>();
            if (string.IsNullOrWhiteSpace(username.Text)) missing.Add("Username");
            if (string.IsNullOrWhiteSpace(name.Text)) missing.Add("Full name");
            if (string.IsNullOrWhiteSpace(phone.Text)) missing.Add("Phone");
            if (string.IsNullOrWhiteSpace(email.Text)) missing.Add("Email");
            if (missing.Count > 0)
            {
                error.Message = "Fill in: " + string.Join(", ", missing) + ".";
                error.IsOpen = true;
                args.Cancel = true;
                return;
            }
            var e = email.Text.Trim();
            if (!e.Contains('@') || !e.Contains('.') || e.EndsWith('@'))
            {
                error.Message = "Enter a valid email address.";
                error.IsOpen = true;
                args.Cancel = true;
                return;
            }
            // A null result means the username is acceptable; any other value is the message to
            // show.
            var usernameErr = ProfileStore.ValidateUsername(username.Text);
            if (usernameErr != null)
            {
                error.Message = usernameErr;
                error.IsOpen = true;
                args.Cancel = true;
                return;
            }

            // The deferral keeps the dialog open until the awaited save finishes. Setting
            // args.Cancel before Complete keeps it open on rejection, and the finally block
            // completes the deferral even if the save throws.
            var deferral = args.GetDeferral();
            try
            {
                // The username goes through ProfileStore's normalisation while the other fields
                // are only trimmed, so blank optional fields are saved as empty strings.
                var result = await ProfileStore.SaveAndPushAsync(new UserProfile
                {
                    Username = ProfileStore.NormalizeUsername(username.Text),
                    FullName = name.Text.Trim(),
                    JobTitle = title.Text.Trim(),
                    OfficeName = office.Text.Trim(),
                    Phone = phone.Text.Trim(),
                    Email = email.Text.Trim(),
                    Website = website.Text.Trim(),
                    City = city.Text.Trim(),
                    Country = country.Text.Trim(),
                    Address = address.Text.Trim(),
                    SyndicateNo = syndicate.Text.Trim(),
                    TaxNumber = tax.Text.Trim(),
                }, licenseKey ?? "");

                if (result.Rejected)
                {
                    error.Message = result.Message ?? "The server rejected these details.";
                    error.IsOpen = true;
                    args.Cancel = true;
                }
            }
            finally { deferral.Complete(); }
        };

        // The result is Primary only when the Save handler finished without cancelling.
        return await dlg.ShowAsync() == ContentDialogResult.Primary;
    }

    /// <summary>
    /// Required headers get " *" and the others get "  (optional)"; a null placeholder becomes an
    /// empty string.
    /// </summary>
    private static TextBox Field(string header, string value, string? placeholder = null, bool required = false) =>
        new()
        {
            Header = required ? header + " *" : header + "  (optional)",
            Text = value,
            PlaceholderText = placeholder ?? "",
            HorizontalAlignment = HorizontalAlignment.Stretch,
            FlowDirection = FlowDirection.LeftToRight,
        };

    /// <summary>
    /// The label is upper-cased with the invariant culture, so the result does not depend on the
    /// user's locale.
    /// </summary>
    private static TextBlock Section(string text) => new()
    {
        Text = text.ToUpperInvariant(), FontSize = 12, FontWeight = FontWeights.SemiBold,
        Margin = new Thickness(0, 6, 0, 0),
        Foreground = (Brush)Application.Current.Resources["TextFillColorSecondaryBrush"],
    };
}

/// <summary>Outcome of the live username-availability check.</summary>
public sealed record UsernameCheck(bool Available, string Message);
