using Jalvanor.Erp.Models.Params.Common;

namespace Jalvanor.Erp.Models.Params
{
    /// <summary>
    /// 注册企业信息查询参数
    /// </summary>
    public class GetRegEntpInfoParam : BaseGetParam
    {
        /// <summary>
        /// 手机号（主键查询条件）
        /// </summary>
        public string? Mobile { get; set; }

        /// <summary>
        /// 企业名称（关键词模糊搜索）
        /// </summary>
        public string? EntpName { get; set; }

        /// <summary>
        /// 统一社会信用代码（关键词模糊搜索）
        /// </summary>
        public string? SocialCreditCode { get; set; }

        /// <summary>
        /// 审核状态：1=已完善, 2=已提交, 3=已通过, 4=被驳回
        /// </summary>
        public int? RegStatus { get; set; }

        /// <summary>
        /// 授权码（关键词搜索）
        /// </summary>
        public string? MachineCode { get; set; }
    }
}
