/*
 * Holds the shell state: one view model per AppSection, built in the constructor, with Navigate
 * swapping CurrentViewModel and calling its InitializeAsync on every visit so each section reloads
 * when shown. Premium state follows the licence service through its PremiumChanged event; losing
 * premium reloads the ads, and the banner shows only while not premium and an ad exists.
 * LoadAdsAsync fetches the banners and the checkout address, and RotateAd steps through them in a
 * loop; both do nothing for premium copies.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using SolleNix.Core.Entities;
using SolleNix.Core.Services;
using SolleNix.ViewModels.Base;

namespace SolleNix.ViewModels;

/// <summary>
/// The main window: navigation over the sections, the update dialog and, for copies that are not
/// premium, the rotating ad banner.
/// </summary>
public partial class MainViewModel : ViewModelBase
{
    private readonly IAdsService _ads;
    private readonly Dictionary<AppSection, ViewModelBase> _sections;
    private List<AdBanner> _adList = new();
    private int _adIndex;

    [ObservableProperty] private AppSection _currentSection;
    [ObservableProperty] private ViewModelBase? _currentViewModel;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBannerVisible))] private bool _isPremium;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsBannerVisible))] private AdBanner? _currentAd;
    [ObservableProperty] private string? _stripeCheckoutUrl;

    public UpdateDialogViewModel UpdateDialog { get; }

    public bool IsBannerVisible => !IsPremium && CurrentAd != null;

    public MainViewModel(ILicenseService license, IAdsService ads, UpdateDialogViewModel updateDialog,
        DashboardViewModel dashboard, PasswordsViewModel passwords, WebAccessViewModel webAccess,
        SecurityViewModel security, RecurringPaymentsViewModel recurringPayments, ToolsViewModel tools,
        ImportViewModel import, UserManagementViewModel userManagement, SettingsViewModel settings)
    {
        _ads = ads;
        UpdateDialog = updateDialog;
        // Every AppSection value passed to Navigate needs an entry here, or the indexer throws
        // KeyNotFoundException.
        _sections = new()
        {
            [AppSection.Dashboard] = dashboard,
            [AppSection.Passwords] = passwords,
            [AppSection.WebAccess] = webAccess,
            [AppSection.Security] = security,
            [AppSection.RecurringPayments] = recurringPayments,
            [AppSection.Tools] = tools,
            [AppSection.Import] = import,
            [AppSection.UserManagement] = userManagement,
            [AppSection.Settings] = settings
        };
        // Starting from false, setting false raises no change, so the constructor loads no ads;
        // banners appear only once LoadAdsAsync is called.
        IsPremium = license.IsPremium;
        license.PremiumChanged += (_, _) => IsPremium = license.IsPremium;
        // Started without awaiting, so the constructor returns before the dashboard finishes
        // loading.
        _ = Navigate(AppSection.Dashboard);
    }

    [RelayCommand]
    private async Task Navigate(AppSection section)
    {
        CurrentSection = section;
        CurrentViewModel = _sections[section];
        await CurrentViewModel.InitializeAsync();
    }

    /// <summary>A copy that stops being premium gets its banners back.</summary>
    partial void OnIsPremiumChanged(bool value)
    {
        if (!value) _ = LoadAdsAsync();
    }

    public async Task LoadAdsAsync()
    {
        if (IsPremium) return;
        var payload = await _ads.GetActiveAsync();
        // A null payload leaves an empty list and a null CurrentAd, which hides the banner.
        _adList = payload?.Ads ?? new();
        StripeCheckoutUrl = payload?.StripeCheckoutUrl;
        _adIndex = 0;
        CurrentAd = _adList.FirstOrDefault();
    }

    /// <summary>Shows the next banner, after the last one the first again.</summary>
    public void RotateAd()
    {
        if (IsPremium || _adList.Count == 0) return;
        // Example with three ads: from index 2 the next index is (2 + 1) % 3 = 0.
        _adIndex = (_adIndex + 1) % _adList.Count;
        CurrentAd = _adList[_adIndex];
    }
}
