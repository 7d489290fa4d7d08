namespace SolleNix.Core.Models;

/// <summary>
/// Which backups rotation keeps: every backup made today and, of older ones, the newest backup of
/// each day for at most ten earlier days.
/// </summary>
public static class BackupRetentionPolicy
{
    private const int EarlierDaysKept = 10;

    public static List<BackupInfo> SelectKeep(IEnumerable<BackupInfo> backups, DateTime today)
    {
        var list = backups.ToList();
        var keep = list.Where(b => b.CreatedAt.Date == today.Date).ToList();
        keep.AddRange(list
            .Where(b => b.CreatedAt.Date < today.Date)
            .GroupBy(b => b.CreatedAt.Date)
            .OrderByDescending(g => g.Key)
            .Take(EarlierDaysKept)
            .Select(g => g.MaxBy(b => b.CreatedAt)!));
        return keep;
    }
}
