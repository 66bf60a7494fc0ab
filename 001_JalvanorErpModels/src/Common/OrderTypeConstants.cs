using Jalvanor.Erp.Models.Common.Enums;

namespace Jalvanor.Erp.Models.Common
{
    /// <summary>
    /// 订单类型常量（单据名称的拼音/英文叫法 → OrderType），供按单据类型分支的页面使用
    /// </summary>
    public static class OrderTypeConstants
    {
        /// <summary>采购订货单</summary>
        public const OrderType CaiGouYDD = OrderType.CG;
        /// <summary>采购验收单</summary>
        public const OrderType CaiGouYSD = OrderType.SH;
        /// <summary>入库单</summary>
        public const OrderType InOrder = OrderType.RK;
        /// <summary>采购退出单</summary>
        public const OrderType ReOrder = OrderType.TC;
        /// <summary>销售单</summary>
        public const OrderType OutOrder = OrderType.XS;
        /// <summary>销售退入单</summary>
        public const OrderType InReOrder = OrderType.TR;
        /// <summary>盘点单</summary>
        public const OrderType InventoryOrder = OrderType.PD;
        /// <summary>销毁出库单</summary>
        public const OrderType DestroyOrder = OrderType.XH;
        /// <summary>报损/报溢单（按数量正负区分）</summary>
        public const OrderType BaoChuRuKu = OrderType.SY;
        /// <summary>发货单</summary>
        public const OrderType DeliveryOrder = OrderType.FH;
        /// <summary>发货退入单</summary>
        public const OrderType DeliveryReOrder = OrderType.FHTR;
        /// <summary>促销单</summary>
        public const OrderType Promotion = OrderType.CX;
        /// <summary>养护单</summary>
        public const OrderType YangHu = OrderType.YH;
        /// <summary>要货登记单</summary>
        public const OrderType YaoHuoDengJi = OrderType.QHDJ;
        /// <summary>首营品种单</summary>
        public const OrderType FirstQiyePinZhong = OrderType.SYSP;
        /// <summary>首营企业单</summary>
        public const OrderType FirstQiyeDanWei = OrderType.SYQY;
        /// <summary>采购询价单</summary>
        public const OrderType CaiGouXunJia = OrderType.XJ;
        /// <summary>拆零单</summary>
        public const OrderType ChaiLingDan = OrderType.CHL;
        /// <summary>成本价调价单</summary>
        public const OrderType JuYGoodsCostTrace = OrderType.TJD;
    }
}
