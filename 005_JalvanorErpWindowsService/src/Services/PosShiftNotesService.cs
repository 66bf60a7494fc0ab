/*
 * Persists one set of shift-handover notes as a JSON file in the user's application-data folder,
 * and returns them to readers until they are cleared or more than 24 hours old. Every operation
 * takes the same lock, and each I/O failure is swallowed, so callers see either no notes or a
 * silent no-op.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Jalvanor.Erp.Windows.Service.Services;

/// <summary>
/// 交班备注服务 — 本地文件保存，24 小时内有效
/// </summary>
public class PosShiftNotesService
{
    /// <summary>
    /// One fixed path per user profile, so each save overwrites the previous notes.
    /// </summary>
    private static readonly string NotesDir = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MelmeVel", "POS");
    private static readonly string NotesPath = Path.Combine(NotesDir, "shift-notes.json");

    private readonly object Lock = new();

    /// <summary>保存交班备注（过滤空行）</summary>
    public void SaveNotes(string cashierName, List<string> notes)
    {
        lock (Lock)
        {
            // Blank and whitespace-only lines are dropped, and a null list is stored as empty.
            // CreatedAt is local time.
            var data = new ShiftNotesData
            {
                CashierName = cashierName,
                Notes = notes?.Where(n => !string.IsNullOrWhiteSpace(n)).ToList() ?? new List<string>(),
                CreatedAt = DateTime.Now
            };
            try
            {
                if (!Directory.Exists(NotesDir))
                {
                    Directory.CreateDirectory(NotesDir);
                }
                var json = JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(NotesPath, json);
            }
            catch { }
        }
    }

    /// <summary>读取待接收的交班备注（超过 24 小时自动清除）</summary>
    public ShiftNotesData? GetPendingNotes()
    {
        lock (Lock)
        {
            try
            {
                if (!File.Exists(NotesPath)) return null;
                var data = JsonSerializer.Deserialize<ShiftNotesData>(File.ReadAllText(NotesPath));
                // A file with no notes is reported as nothing pending but is not deleted.
                if (data is null || data.Notes is null || data.Notes.Count == 0) return null;
                // Example: notes saved at 08:00 are still returned at exactly 08:00 the next day
                // and are cleared at 08:01.
                if ((DateTime.Now - data.CreatedAt).TotalHours > 24)
                {
                    // ClearNotes takes the same lock again. Monitor locks are re-entrant on the
                    // same thread, so this does not block.
                    ClearNotes();
                    return null;
                }
                return data;
            }
            catch
            {
                // An unreadable or malformed file is reported as no notes and left in place.
                return null;
            }
        }
    }

    /// <summary>清除交班备注</summary>
    public void ClearNotes()
    {
        lock (Lock)
        {
            try
            {
                if (File.Exists(NotesPath))
                {
                    File.Delete(NotesPath);
                }
            }
            catch { }
        }
    }
}

/// <summary>交班备注数据</summary>
public class ShiftNotesData
{
    /// <summary>
    /// The JSON keys are camelCase and match what SaveNotes writes.
    /// </summary>
    [JsonPropertyName("createdAt")]
    public DateTime CreatedAt { get; set; }

    [JsonPropertyName("cashierName")]
    public string CashierName { get; set; } = "";

    [JsonPropertyName("notes")]
    public List<string> Notes { get; set; } = new();
}
