// Stand-in for QuestPDF (not served): finds the installed TrueType fonts by family name and hands them to PdfSharpCore.
using System.Text;
using PdfSharpCore.Fonts;

namespace QuestPDF.Elements;

/// <summary>
/// Fonts with TrueType outlines in the system font folders, by every family name they carry (so "WenQuanYi Micro Hei"
/// and "文泉驿微米黑" both match). Fonts with CFF outlines are left out: PdfSharpCore cannot embed a subset of them.
/// A face inside a collection (.ttc) is handed over as a font file of its own.
/// </summary>
internal sealed class SystemFonts : IFontResolver
{
    private static readonly Lazy<Dictionary<string, List<(string Path, int Index, bool Bold)>>> Faces = new(Scan);
    private static readonly object Gate = new();

    internal static void Install()
    {
        lock (Gate)
            if (GlobalFontSettings.FontResolver is not SystemFonts) GlobalFontSettings.FontResolver = new SystemFonts();
    }

    internal static void Require(string family)
    {
        if (!Faces.Value.ContainsKey(family))
            throw new InvalidOperationException($"Font '{family}' not found: no TrueType font of that family is installed.");
    }

    public string DefaultFontName => Faces.Value.Keys.FirstOrDefault() ?? "";

    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        if (!Faces.Value.TryGetValue(familyName, out var faces)) return null;
        var face = faces.FirstOrDefault(f => f.Bold == isBold, faces[0]);
        // Faces are not told apart by slant, so italic text is an upright face slanted by
        // PdfSharpCore, where QuestPDF picks the family's italic face if one is installed.
        return new FontResolverInfo($"{face.Index}|{face.Path}", isBold && !face.Bold, isItalic);
    }

    public byte[] GetFont(string faceName)
    {
        var sep = faceName.IndexOf('|');
        var bytes = File.ReadAllBytes(faceName[(sep + 1)..]);
        return Encoding.ASCII.GetString(bytes, 0, 4) == "ttcf" ? FaceOf(bytes, int.Parse(faceName[..sep])) : bytes;
    }

    private static uint U32(byte[] b, long o) => (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]);
    private static int U16(byte[] b, long o) => b[o] << 8 | b[o + 1];

    /// <summary>One face of a collection as a font file: its table directory and tables, with the offsets moved.</summary>
    private static byte[] FaceOf(byte[] ttc, int index)
    {
        var start = U32(ttc, 12 + 4 * index);
        var count = U16(ttc, start + 4);
        var ms = new MemoryStream();
        ms.Write(ttc, (int)start, 12 + 16 * count);
        var directory = ms.ToArray();
        for (var i = 0; i < count; i++)
        {
            var record = 12 + 16 * i;
            var at = (uint)ms.Length;
            ms.Write(ttc, (int)U32(ttc, start + record + 8), (int)U32(ttc, start + record + 12));
            while (ms.Length % 4 != 0) ms.WriteByte(0);
            for (var k = 0; k < 4; k++) directory[record + 8 + k] = (byte)(at >> (24 - 8 * k));
        }
        var font = ms.ToArray();
        directory.CopyTo(font, 0);
        return font;
    }

    private static Dictionary<string, List<(string, int, bool)>> Scan()
    {
        var faces = new Dictionary<string, List<(string, int, bool)>>(StringComparer.OrdinalIgnoreCase);
        var home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        var folders = new[] { Environment.GetFolderPath(Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
            Path.Combine(home, ".fonts"), Path.Combine(home, ".local/share/fonts"), "/Library/Fonts", "/System/Library/Fonts" };
        foreach (var folder in folders.Where(f => f != "" && Directory.Exists(f)))
        foreach (var path in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                     .Where(p => new[] { ".ttf", ".ttc", ".otf" }.Contains(Path.GetExtension(p).ToLowerInvariant())))
        {
            try
            {
                using var file = File.OpenRead(path);
                byte[] Read(long at, int length)
                {
                    var buffer = new byte[length];
                    file.Position = at;
                    file.ReadExactly(buffer);
                    return buffer;
                }
                var head = Read(0, 12);
                var starts = Encoding.ASCII.GetString(head, 0, 4) == "ttcf"
                    ? Enumerable.Range(0, (int)U32(head, 8)).Select(i => U32(Read(12 + 4 * i, 4), 0)).ToList()
                    : new List<uint> { 0 };
                for (var index = 0; index < starts.Count; index++)
                {
                    var records = Read(starts[index] + 12, 16 * U16(Read(starts[index], 12), 4));
                    var tables = Enumerable.Range(0, records.Length / 16).ToDictionary(
                        i => Encoding.ASCII.GetString(records, 16 * i, 4), i => (At: U32(records, 16 * i + 8), Length: (int)U32(records, 16 * i + 12)));
                    if (!tables.ContainsKey("glyf") || !tables.TryGetValue("name", out var name) || !tables.TryGetValue("head", out var headTable)) continue;
                    var bold = (U16(Read(headTable.At + 44, 2), 0) & 1) != 0;
                    var names = Read(name.At, name.Length);
                    for (var r = 6; r < 6 + 12 * U16(names, 2); r += 12)
                    {
                        if (U16(names, r + 6) != 1) continue;
                        var text = names.AsSpan(U16(names, 4) + U16(names, r + 10), U16(names, r + 8));
                        var family = U16(names, r) == 1 ? Encoding.Latin1.GetString(text) : Encoding.BigEndianUnicode.GetString(text);
                        if (!faces.TryGetValue(family, out var list)) faces[family] = list = new();
                        if (!list.Contains((path, index, bold))) list.Add((path, index, bold));
                    }
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException or IndexOutOfRangeException or EndOfStreamException)
            {
                // not a readable font file: left out
            }
        }
        return faces;
    }
}
