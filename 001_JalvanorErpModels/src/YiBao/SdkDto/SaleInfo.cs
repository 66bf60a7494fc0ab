using FreeSql.DataAnnotations;
using Jalvanor.Erp.Models.Dtos;
using System;

namespace Jalvanor.Erp.Models.YiBao.SdkDto
{  
    /// <summary>
    /// 销售信息表
    /// </summary>
    [Serializable]
    [TableAttribute(DisableSyncStructure = true)]
    [Obsolete]
    public class SaleInfo :SaleListDto
    {
        /// <summary>
        /// 是否为参与积分的销售
        /// </summary>
        public bool IsCanRetail { get; set; }

        /// <summary>
        /// Read-only alias of CreationTime; it has no setter, so it can't be assigned from
        /// deserialised input.
        /// </summary>
        public DateTime CreateTime { get => CreationTime;   }

        /// <summary>
        /// 销售小计
        /// </summary>
        public decimal Allprice { get; set; }
        /// <summary>
        /// 购药编码
        /// </summary>
        public bool MonCode { get ; set; }
        /// <summary>
        /// 购药编码
        /// </summary>
        public string OperID { get; set; }
        /// <summary>
        /// 销售人
        /// </summary>
        public string SalerID { get; set; }
        /// <summary>
        /// 会员ID
        /// </summary>
        public int memberID { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public int SaleFavorable { get; set; }
        /// <summary>
        /// 是否为赠品
        /// </summary>
        public bool IsGifts { get; set; }
        /// <summary>
        /// 赠品折价比例
        /// </summary>
        public string GiftsProportion { get; set; }
        /// <summary>
        /// 赠品父项目die
        /// </summary>
        public string GiftsParentCode { get; set; }
        /// <summary>
        /// 销售类别码表 无扣零（24） 会员价（1C） 特价  （1T）     增加两个类别 店内00不见了 增加了扣零 1Z 不扣零 1F
        /// </summary>
        public string SaleType { get; set; }
        /// <summary>
        /// 会员价优惠合计
        /// </summary>
        public decimal CommAmt { get; set; }
        /// <summary>
        /// 赠送积分
        /// </summary>
        public float Integral { get; set; }
        /// <summary>
        /// 限购数量,0表示不限购
        /// </summary>
        public int LmtQty { get; set; }
        /// <summary>
        /// 是否是医保药品
        /// </summary>
        public bool IsYBDrug { get; set; }
        /// <summary>
        /// 是否为积分兑换商品 0[正常销售] 1[销售参与积分兑换] 2[兑换商品的销售]
      
        /// </summary>
        public int DiscountIntegralState { get; set; }
        /// <summary>
        /// 活动前的售价
        /// </summary>
        public decimal OldPrice { get; set; }
        /// <summary>
        /// 销售通用名
        /// </summary>
        public string RxSaleName { get; set; }
        /// <summary>
        /// 身份证信息
        /// </summary>
        public string IdentityCard { get; set; }
        /// <summary>
        /// 120分割
        /// </summary>
        public string RX { get; set; }

        /// <summary>
        /// 中途记录促销标识用
        /// </summary>
        public bool IsPromotion { get; set; }
        /// <summary>
        /// 原价
        /// </summary>
        public string InitialPriceF2 { get; set; }
        /// <summary>
        /// 售价
        /// </summary>
        public string SalePriceF2 { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public string SaleNumF2 { get; set; }
        /// <summary>
        /// 小计
        /// </summary>
        public string AllpriceF2 { get; set; }
        /// <summary>
        /// 特药类型名
        /// </summary>
        public string SpecialDrgTypeName { get; set; }
        /// <summary>
        /// 医保药类别名
        /// </summary>
        public string YBDrgTypeName { get; set; }
        /// <summary>
        /// 医保food 用到
        /// </summary>
        public string hosp_appr_flag { get; set; }

        /// <summary>
        /// 是否为特价 除了特价本身外 特价商品做为赠送品也要被算作特价商品
        /// </summary>
        public bool IsCutPromotion { get; set; }

        /// <summary>
        /// 是否为满就赠、满就送 或 N元任选
        /// </summary>
        public bool IsUseFavourable { get; set; }

        /// <summary>
        /// 促销标识 0为无  1为满就送 2为特价 3为N元任选 4为特价(包含非促销销售类型中的) 5为特殊价[指限定价格，例如每日的特价菜]
        /// </summary>
        private int _PromotionFlag;
        /// <summary>
        /// Flags are tested in fixed order and the first match wins: a gift is always 1 even if
        /// also on special price. The category check only returns 3 when IsFourCategoryDrug is
        /// true; null or false falls through to the next tests. The stored value is returned only
        /// when no test matches, so setting this is overridden by any matching flag.
        /// </summary>
        public int PromotionFlag { get
            {
                if (IsGifts|| SaleType== "5")
                {
                    return 1;
                }
                if (IsUseFavourable|| SaleType == "1Y")
                {
                    if (IsFourCategoryDrug.HasValue) {
                        if (IsFourCategoryDrug.Value) {
                            return 3;
                        }
                    } 
                }
                if (IsPromotion || SaleType == "1T")
                {
                    return 2;
                }
                if (IsCutPromotion|| SaleType == "8")
                {
                    return 4;
                }
                // && binds tighter than ||, so SaleType "7" alone returns 5 even with no
                // PromotionNo; "0" counts as no activity.
                if (!string.IsNullOrWhiteSpace(PromotionNo)&&PromotionNo!="0"|| SaleType == "7")
                {
                    return 5;
                }
                return _PromotionFlag;
            }

            set {
                _PromotionFlag = value;
            }
        }

        /// <summary>
        /// 活动编码号
        /// </summary>
        public string PromotionNo { get; set; }
        /// <summary>
        /// 销售界面的索引值
        /// </summary>
        private int _IndexSaleView = -1;
        /// <summary>
        /// -1 by default, meaning the line is not yet placed in the sale view.
        /// </summary>
        public int IndexSaleView { get { return _IndexSaleView; } set { _IndexSaleView = value; } }

        /// <summary>
        /// 之前缺少disDtlGridView部分字段，为了方便展示在InputSub中添加了这两个变量
        /// </summary>
        public string DrugName { get; set; }
        public string DrugTypeName { get; set; }
    }

    /// <summary>
    /// 销售信息表-扩展类
    /// </summary>
    public class SaleInfoExt : SaleInfo
    {
        /// <summary>
        /// These hide the base members of the same name with string versions; which one is used
        /// depends on the static type of the reference.
        /// </summary>
        public string UsefulDate { get; set; }
        public string InitialPrice { get; set; }
        public string SalePrice { get; set; }
        public string SaleNum { get; set; }
        /// <summary>
        /// Hides the decimal Allprice of SaleInfo, so code holding a SaleInfo reference still sees
        /// the decimal.
        /// </summary>
        public string Allprice { get; set; }
        public string SpecialDrgType { get; set; }
        public string YBDrgType { get; set; }
    }
}
