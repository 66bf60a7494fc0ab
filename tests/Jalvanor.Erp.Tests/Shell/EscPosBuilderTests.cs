/*
 * One test builds a receipt with a bold Chinese text line, a separator and a line of unrecognised
 * type, then compares EscPosBuilder's whole byte output with an annotated expected sequence.
 */
using Jalvanor.Erp.Models.Dtos.Print;
using Jalvanor.Erp.Windows.Busi.WebBridge.Helpers;
using Xunit;

namespace Jalvanor.Erp.Tests.Shell;

public class EscPosBuilderTests
{
    [Fact]
    public void Receipt_with_Chinese_text_prints_GB18030_bytes_then_feeds_cuts_and_opens_the_drawer()
    {
        // CharsPerLine 4 sets the separator to four dashes; the "unknown" line adds no bytes at
        // all to the expected output.
        var render = new ReceiptRenderResultDto
        {
            CharsPerLine = 4,
            FeedLines = 3,
            AutoCut = true,
            OpenCashDrawer = true,
            Lines =
            {
                new ReceiptLineDto { Type = "text", Text = "药店 小票", Bold = true },
                new ReceiptLineDto { Type = "separator" },
                new ReceiptLineDto { Type = "unknown", Text = "skipped" },
            },
        };

        byte[] bytes = EscPosBuilder.Build(render);

        byte[] expected =
        [
            0x1B, 0x40,                                     // ESC @ init
            0x1B, 0x61, 0x00,                               // left
            0x1B, 0x45, 0x01, 0x1D, 0x21, 0x00,             // bold on, normal height
            0xD2, 0xA9, 0xB5, 0xEA, 0x20, 0xD0, 0xA1, 0xC6, 0xB1, 0x0A, // "药店 小票" in GB18030 + LF
            0x1B, 0x45, 0x00, 0x1D, 0x21, 0x00,             // style reset
            0x1B, 0x45, 0x00, 0x1D, 0x21, 0x00, 0x1B, 0x61, 0x00, // separator: plain, left
            0x2D, 0x2D, 0x2D, 0x2D, 0x0A,                   // CharsPerLine dashes
            0x1B, 0x64, 0x03,                               // feed 3
            0x1D, 0x56, 0x42, 0x00,                         // cut
            0x1B, 0x70, 0x00, 0x19, 0xFA,                   // cash drawer
        ];
        // The whole array is compared, so any extra, missing or reordered command byte fails the
        // test.
        Assert.Equal(expected, bytes);
    }
}
