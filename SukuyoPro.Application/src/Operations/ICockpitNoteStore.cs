/*
 * Declares per-customer note storage: entries are loaded, appended or updated, deleted one at a
 * time by entry id, or all cleared for one customer.
 */
namespace SukuyoPro.Application.Operations;

/// <summary>お客様カルテのメモ（顧客ごと）の永続化境界。</summary>
public interface ICockpitNoteStore
{
    IReadOnlyList<CockpitNoteEntry> Load(string customerId);
    void Append(string customerId, CockpitNoteEntry entry);
    void Update(string customerId, CockpitNoteEntry entry);
    void Delete(string customerId, string entryId);
    void DeleteAll(string customerId);
}
