namespace SolleNix.Core.Entities;

/// <summary>
/// The ads server's answer: the banners to rotate and the address of the premium checkout.
/// </summary>
public class AdsPayload
{
    public List<AdBanner> Ads { get; set; } = new();
    public string? StripeCheckoutUrl { get; set; }
}
