namespace SolleNix.Core.Entities;

/// <summary>
/// One banner of the ads payload; TargetUrl is opened on click.
/// </summary>
public class AdBanner
{
    public string Title { get; set; } = string.Empty;
    public string ImageUrl { get; set; } = string.Empty;
    public string TargetUrl { get; set; } = string.Empty;
}
