using System;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// 销售数据Dto
    /// </summary>
    public class TradeHomeSalesDataDto
    {
        /// <summary>
        /// 日期
        /// </summary>
        public DateTime Date { get; set; }
        
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal SalesAmount { get; set; }
        
        /// <summary>
        /// 订单数量
        /// </summary>
        public int OrderCount { get; set; }
        
        /// <summary>
        /// 平均单价
        /// </summary>
        public decimal AveragePrice { get; set; }
    }

    /// <summary>
    /// 系统预警Dto
    /// </summary>
    public class TradeHomeAlertDto
    {
        /// <summary>
        /// 预警ID
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// 预警标题
        /// </summary>
        public string Title { get; set; }
        
        /// <summary>
        /// 预警描述
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// 预警级别：1-低，2-中，3-高
        /// </summary>
        public int Level { get; set; }
        
        /// <summary>
        /// 预警时间
        /// </summary>
        public DateTime AlertTime { get; set; }
        
        /// <summary>
        /// 预警类型：1-临期商品，2-低库存，3-其他
        /// </summary>
        public int Type { get; set; }
    }

    /// <summary>
    /// 系统待办Dto
    /// </summary>
    public class TradeHomeTodoDto
    {
        /// <summary>
        /// 待办ID
        /// </summary>
        public int Id { get; set; }
        
        /// <summary>
        /// 待办标题
        /// </summary>
        public string Title { get; set; }
        
        /// <summary>
        /// 待办描述
        /// </summary>
        public string Description { get; set; }
        
        /// <summary>
        /// 优先级：1-低，2-中，3-高
        /// </summary>
        public int Priority { get; set; }
        
        /// <summary>
        /// 是否完成
        /// </summary>
        public bool IsCompleted { get; set; }
        
        /// <summary>
        /// 创建时间
        /// </summary>
        public DateTime CreateTime { get; set; }
    }
    /// <summary>
    /// GSP 三大台账今日/本月执行状态汇总 DTO
    /// </summary>
    public class GspTodoStatusDto
    {
        /// <summary>今日温湿度已录入条数</summary>
        public int TempHumidityTodayCount { get; set; }

        /// <summary>温湿度每日最低要求条数（固定 2：上午 + 下午）</summary>
        public int TempHumidityRequired { get; set; } = 2;

        /// <summary>本月是否已有卫生检查记录</summary>
        public bool SanitationDoneToday { get; set; }

        /// <summary>本月是否已有更衣桶清洗记录</summary>
        public bool DressBucketDoneThisMonth { get; set; }

        /// <summary>本月是否已有换桶清洁记录</summary>
        public bool ClearBucketDoneThisMonth { get; set; }

        /// <summary>本月是否已有药品维护记录（任意一条即可）</summary>
        public bool DrugMaintDoneThisMonth { get; set; }

        /// <summary>本月是否已有设备维护记录</summary>
        public bool DeviceMaintDoneThisMonth { get; set; }
    }
}
