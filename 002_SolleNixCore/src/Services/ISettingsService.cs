/*
 * ISettingsService is a key-value settings store with string and boolean accessors. Each getter
 * takes a default value, which is an empty string or false unless the caller supplies one.
 */
namespace SolleNix.Core.Services;

public interface ISettingsService
{
    Task<string> GetAsync(string key, string defaultValue = "");
    Task SetAsync(string key, string value);
    Task<bool> GetBoolAsync(string key, bool defaultValue = false);
    Task SetBoolAsync(string key, bool value);
}
