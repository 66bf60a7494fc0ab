namespace Jalvanor.Erp.Models.Dtos.Print
{
    /// <summary>
    /// 小票打印行：text / separator / blank / logo / barcode / qrcode。
    /// </summary>
    public class ReceiptLineDto
    {
        /// <summary>行类型</summary>
        public string Type { get; set; } = "text";

        /// <summary>文本（条码、二维码行为其内容）</summary>
        public string Text { get; set; } = string.Empty;

        /// <summary>对齐：left / center / right</summary>
        public string Align { get; set; } = "left";

        /// <summary>加粗</summary>
        public bool Bold { get; set; }

        /// <summary>倍高</summary>
        public bool DoubleHeight { get; set; }
    }
}
