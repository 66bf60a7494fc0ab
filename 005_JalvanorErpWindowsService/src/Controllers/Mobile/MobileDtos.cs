using System;
using System.Collections.Generic;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// TOTP 登录请求
    /// </summary>
    public class MobileTotpLoginRequest
    {
        /// <summary>
        /// 用户 ID
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 6 位验证码
        /// </summary>
        public string Code { get; set; } = "";

        /// <summary>
        /// 设备 ID
        /// </summary>
        public string DeviceId { get; set; } = "";
    }

    /// <summary>
    /// 密码登录请求
    /// </summary>
    public class MobilePasswordLoginRequest
    {
        /// <summary>
        /// 登录名(管理端为手机号,普通员工为登录名)
        /// </summary>
        public string LoginName { get; set; } = "";

        /// <summary>
        /// 密码(兼容明文和 SHA256 两种格式)
        /// </summary>
        public string Password { get; set; } = "";
    }

    /// <summary>
    /// 设置业务 PIN 码请求
    /// </summary>
    public class MobileSetPinRequest
    {
        /// <summary>
        /// 6 位数字 PIN 码
        /// </summary>
        public string Pin { get; set; } = "";
    }

    /// <summary>
    /// 修改本人密码请求
    /// </summary>
    public class MobileChangePasswordRequest
    {
        /// <summary>
        /// 旧密码(明文或 SHA256)
        /// </summary>
        public string OldPassword { get; set; } = "";

        /// <summary>
        /// 新密码(明文或 SHA256)
        /// </summary>
        public string NewPassword { get; set; } = "";
    }

    /// <summary>
    /// Token 刷新请求
    /// </summary>
    public class MobileRefreshRequest
    {
        /// <summary>
        /// refresh token
        /// </summary>
        public string RefreshToken { get; set; } = "";
    }

    /// <summary>
    /// 登录结果
    /// </summary>
    public class MobileLoginResult
    {
        /// <summary>
        /// JWT access token
        /// </summary>
        public string Token { get; set; } = "";

        /// <summary>
        /// 员工编码(管理端登录为空)
        /// </summary>
        public string UserId { get; set; } = "";

        /// <summary>
        /// 员工姓名(管理端登录为门店名称)
        /// </summary>
        public string UserName { get; set; } = "";

        /// <summary>
        /// 登录名(手机号或员工账号)
        /// </summary>
        public string LoginName { get; set; } = "";

        /// <summary>
        /// access token 过期时间
        /// </summary>
        public DateTime ExpiresAt { get; set; }

        /// <summary>
        /// refresh token
        /// </summary>
        public string RefreshToken { get; set; } = "";

        /// <summary>
        /// refresh token 过期时间
        /// </summary>
        public DateTime RefreshTokenExpireAt { get; set; }

        /// <summary>
        /// 是否为管理端登录(老板)
        /// </summary>
        public bool IsManagement { get; set; }

        /// <summary>
        /// TOTP 密钥(管理端登录时返回,供 APP 生成动态验证码)
        /// </summary>
        public string TotpSecret { get; set; } = "";

        /// <summary>
        /// 员工角色，对齐 tb_Employee.UserType 的中文口径:
        /// 管理员 / 收银员 / 业务员 / 收银+业务 (普通员工登录时返回员工身份)。
        /// 管理端登录时为空(走 IsManagement 分支)。
        /// </summary>
        public string UserType { get; set; } = "";

        /// <summary>
        /// 当前登录门店账套 ID。
        /// 供 H5 在登录时把它写进本地缓存，后续 API 请求会带上 X-Tenant-Id 头。
        /// </summary>
        public string TenantId { get; set; } = "";

        /// <summary>
        /// 门店名称，方便 H5 登录后直接展示，无需额外请求店铺信息接口。
        /// </summary>
        public string StoreName { get; set; } = "";
    }

    /// <summary>
    /// 门店信息 DTO
    /// </summary>
    public class MobileStoreInfo
    {
        /// <summary>
        /// 企业名称(全称)
        /// </summary>
        public string EntpName { get; set; } = "";

        /// <summary>
        /// 企业名称简称
        /// </summary>
        public string EntpNameSimple { get; set; } = "";

        /// <summary>
        /// 许可证号(药品经营许可证)
        /// </summary>
        public string License { get; set; } = "";

        /// <summary>
        /// 统一社会信用代码
        /// </summary>
        public string SocialCreditCode { get; set; } = "";

        /// <summary>
        /// 注册地址
        /// </summary>
        public string RegAddress { get; set; } = "";

        /// <summary>
        /// 地区
        /// </summary>
        public string Region { get; set; } = "";

        /// <summary>
        /// 法定代表人
        /// </summary>
        public string LegalRepresentative { get; set; } = "";

        /// <summary>
        /// 负责人
        /// </summary>
        public string Manager { get; set; } = "";

        /// <summary>
        /// 质量负责人
        /// </summary>
        public string QualityManager { get; set; } = "";

        /// <summary>
        /// 经营方式(如零售/批发)
        /// </summary>
        public string OperateMode { get; set; } = "";

        /// <summary>
        /// 质量联系人
        /// </summary>
        public string ContactPerson { get; set; } = "";

        /// <summary>
        /// 质量联系人电话
        /// </summary>
        public string ContactPersonPhone { get; set; } = "";

        /// <summary>
        /// 经营范围
        /// </summary>
        public string BusinessScope { get; set; } = "";

        /// <summary>
        /// 营业执照有效期开始日
        /// </summary>
        public DateTime? LicenseApproveDate { get; set; }

        /// <summary>
        /// 营业执照有效期结束日
        /// </summary>
        public DateTime? LicenseUsefulDate { get; set; }

        /// <summary>
        /// 产品授权有效期至
        /// </summary>
        public DateTime? LicenseEndTime { get; set; }

        /// <summary>
        /// 是否定点医药机构
        /// </summary>
        public bool IsFixedMedical { get; set; }

        /// <summary>
        /// 是否检查追溯码(IsTraceCode 开关)
        /// </summary>
        public bool IsTraceCode { get; set; }

        /// <summary>
        /// 医保授权有效期至
        /// </summary>
        public DateTime? YBEndTime { get; set; }

        /// <summary>
        /// 追溯码授权有效期至
        /// </summary>
        public DateTime? TraceCodeEndTime { get; set; }

        /// <summary>
        /// 当前店铺 ID
        /// </summary>
        public string TenantId { get; set; } = "";
    }

    /// <summary>
    /// 打印设置 DTO
    /// </summary>
    public class MobilePrintSettings
    {
        /// <summary>
        /// 是否在客户小票头部打印门店名称
        /// </summary>
        public bool IsPrintName { get; set; }

        /// <summary>
        /// 是否打印营业员两列
        /// </summary>
        public bool IsPrintDetail { get; set; }

        /// <summary>
        /// 收款列表小票样式,true=票据样式
        /// </summary>
        public bool IsPayListType { get; set; }

        /// <summary>
        /// 自动更新打印频率(秒)
        /// </summary>
        public int PrtUpSpan { get; set; }

        /// <summary>
        /// 各模块默认打印模板,模块名 → 模板名+物理文件名
        /// </summary>
        public List<MobilePrintTemplateItem> DefaultTemplates { get; set; } = new();

        /// <summary>
        /// 当前店铺 ID
        /// </summary>
        public string TenantId { get; set; } = "";
    }

    /// <summary>
    /// 单个模块的默认打印模板信息
    /// </summary>
    public class MobilePrintTemplateItem
    {
        /// <summary>
        /// 模块名,对应 tb_Bill.BillTableType
        /// </summary>
        public string ModuleName { get; set; } = "";

        /// <summary>
        /// 模板显示名(tb_PrintSet.PrintName)
        /// </summary>
        public string TemplateName { get; set; } = "";

        /// <summary>
        /// 物理文件名(PrintPath,已去目录前缀)
        /// </summary>
        public string TemplateFileName { get; set; } = "";
    }

    /// <summary>
    /// 员工概览统计
    /// </summary>
    public class MobileEmployeeListResult
    {
        /// <summary>
        /// 员工总数
        /// </summary>
        public int TotalCount { get; set; }

        /// <summary>
        /// 在职
        /// </summary>
        public int ActiveCount { get; set; }

        /// <summary>
        /// 管理员
        /// </summary>
        public int ManagementCount { get; set; }

        /// <summary>
        /// 业务员
        /// </summary>
        public int SalerCount { get; set; }

        /// <summary>
        /// 当前店铺 ID
        /// </summary>
        public string TenantId { get; set; } = "";

        /// <summary>
        /// 员工列表
        /// </summary>
        public List<MobileEmployeeListItem> Items { get; set; } = new();
    }

    /// <summary>
    /// PIN 码登录请求
    /// </summary>
    public class MobilePinLoginRequest
    {
        /// <summary>用户 ID</summary>
        public string UserId { get; set; } = "";

        /// <summary>6 位数字 PIN 码</summary>
        public string Pin { get; set; } = "";
    }

    /// <summary>
    /// 绑定小程序设备请求
    /// </summary>
    public class MobileBindDeviceRequest
    {
        /// <summary>设备 ID</summary>
        public string DeviceId { get; set; } = "";

        /// <summary>要绑定的用户 ID（可空；给出时须为当前登录账号）</summary>
        public string UserId { get; set; } = "";
    }

    /// <summary>
    /// 绑定设备结果（TOTP 密钥供小程序生成验证码）
    /// </summary>
    public class MobileBindResult
    {
        public string TotpSecret { get; set; } = "";
        public string UserId { get; set; } = "";
        public string UserName { get; set; } = "";
    }

    /// <summary>
    /// 员工列表项
    /// </summary>
    public class MobileEmployeeListItem
    {
        public string UserId { get; set; } = "";
        public string UserCode { get; set; } = "";
        public string UserName { get; set; } = "";
        public string LoginName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string UserType { get; set; } = "";
        public string UserTypeLabel { get; set; } = "";
        public bool IsManagement { get; set; }
        public bool IsSaler { get; set; }
        public bool State { get; set; }
        public List<string> Roles { get; set; } = new();

        /// <summary>角色名以“ · ”连接；无角色时为用户类型名</summary>
        public string RolesText { get; set; } = "";
    }

    /// <summary>
    /// 扫码绑定二维码内容（"ip|端口|用户ID|租户ID"）
    /// </summary>
    public class MobileQrCodeData
    {
        public string QrContent { get; set; } = "";
        public string ServerIp { get; set; } = "";
        public int ServerPort { get; set; }
        public string UserId { get; set; } = "";
        public string TenantId { get; set; } = "";
    }

    /// <summary>
    /// 当前登录用户资料
    /// </summary>
    public class MobileUserProfile
    {
        public string UserId { get; set; } = "";
        public string UserName { get; set; } = "";
        public string LoginName { get; set; } = "";
        public string Phone { get; set; } = "";
        public string UserType { get; set; } = "";
        public bool IsManagement { get; set; }
        public bool IsSaler { get; set; }
        public string RoleName { get; set; } = "";
        public string StoreName { get; set; } = "";
        public DateTime LastLoginTime { get; set; }
    }
}
