/*
 * SignInventoryParam is the request to record a signature on a count sheet, and
 * InventorySignatureDto is the signature record. The request carries no signer or time. The DTO
 * adds SignerId, SignerName and SignTime, and stores its other fields as they are.
 */
using System;
using System.ComponentModel;
using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 盘点核心版 · 签名参数
    /// </summary>
    public class SignInventoryParam : BaseParam
    {
        [Description("盘点单号")]
        public string OrderNo { get; set; } = string.Empty;

        /// <summary>
        /// A caller that doesn't set SignRole gets "Counter".
        /// </summary>
        [Description("签名角色")]
        public string SignRole { get; set; } = "Counter";

        [Description("明细Id(可选)")]
        public Guid? DetailId { get; set; }

        [Description("签名图片base64")]
        public string? SignImage { get; set; }

        [Description("客户端IP")]
        public string? ClientIp { get; set; }

        [Description("设备信息")]
        public string? DeviceInfo { get; set; }

        [Description("备注")]
        public string? Remark { get; set; }
    }

    /// <summary>
    /// 盘点核心版 · 签名DTO
    /// </summary>
    public class InventorySignatureDto
    {
        public Guid Id { get; set; }
        public string OrderNo { get; set; } = string.Empty;
        public string SignRole { get; set; } = string.Empty;
        /// <summary>
        /// DetailId is a string here but a Guid? on SignInventoryParam, so moving values between
        /// the two needs a conversion.
        /// </summary>
        public string? DetailId { get; set; }
        public string SignerId { get; set; } = string.Empty;
        public string SignerName { get; set; } = string.Empty;
        public DateTime SignTime { get; set; }
        public string? SignImage { get; set; }
        public string? ClientIp { get; set; }
        public string? DeviceInfo { get; set; }
        public string? Remark { get; set; }
    }
}
