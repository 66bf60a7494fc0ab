using System.Collections.Generic;

namespace Jalvanor.Erp.Models.Dtos
{
    /// <summary>
    /// This is the response envelope of the external barcode lookup service. The property names
    /// match the service's JSON keys exactly, which is why they use lowercase and underscores.
    /// Renaming them breaks deserialization unless a mapping attribute is added.
    /// </summary>
    public class GoodBarCodeApiResult
    {
        /// <summary>
        /// All of these are strings, so numeric or absent values arrive as text or null. Callers
        /// must parse them and check them for null before use.
        /// </summary>
        public string showapi_res_error { get; set; }
        public string showapi_res_id { get; set; }
        public string showapi_res_code { get; set; }
        /// <summary>
        /// 计算本次记费的条数
        /// </summary>
        public string showapi_fee_num { get; set; }
        /// <summary>
        /// This may be null when the call itself fails, so read showapi_res_code and
        /// showapi_res_error before using the body.
        /// </summary>
        public GoodsInfoByBarCode showapi_res_body { get; set; }
    }

    /// <summary>
    /// The field names mirror the service payload. All values are strings, including price, sizes
    /// and weights, so numeric use needs parsing. Treat ret_code equal to "0" together with flag
    /// being true as a hit. The other fields may be empty on a miss.
    /// </summary>
    public class GoodsInfoByBarCode
    {
        /// <summary>
        /// 响应码（ret_code=0表示查到商品） 
        /// </summary>
        public string ret_code { get; set; }

        /// <summary>
        /// 响应码说明
        /// </summary>
        public string remark { get; set; }

        /// <summary>
        /// 是否查询到商品信息.false:未查询到商品信息；true:查询到商品信息
        /// </summary>
        public bool flag { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string code { get; set; }

        /// <summary>
        /// 商品名称.
        /// </summary>
        public string GoodName { get; set; }

        /// <summary>
        /// 商品参考价格（商品市场参考价格）
        /// </summary>
        public string price { get; set; }

        /// <summary>
        /// 商品规格（大小）
        /// </summary>
        public string spec { get; set; }

        /// <summary>
        /// 商品品牌
        /// </summary>
        public string trademark { get; set; }

        /// <summary>
        /// 商品原产国（该国家所生产的商品会比较多）
        /// </summary>
        public string ycg { get; set; }

        /// <summary>
        /// 商品制造商
        /// </summary>
        public string manuName { get; set; }

        /// <summary>
        /// 商品制造商地址
        /// </summary>
        public string manuAddress { get; set; }

        /// <summary>
        /// 商品GS1类别【1-酒类商品;2-饮料商品;3-食品商品;4-消费用化学制品;5-家居日用商品;6-工具器材类商品;7-服饰箱包类商品;8-化妆用品;9-箱包行李;10-药品;11-保健品】
        /// </summary>
        public string goodsType { get; set; }

        /// <summary>
        /// 商品描述
        /// </summary>
        public string note { get; set; }

        /// <summary>
        /// 商品图片（淘宝图片。有些商品有自身图片）
        /// </summary>
        public string img { get; set; }

        /// <summary>
        /// 商品条码图片
        /// </summary>
        public string sptmImg { get; set; }

        /// <summary>
        /// 商品图片列表
        /// </summary>
        public List<string> imgList { get; set; }

        /// <summary>
        /// GPC商品分类编码（国际统一通用分类）
        /// </summary>
        public string gpc { get; set; }
        /// <summary>
        /// GPC分类（具体的分类明细）
        /// </summary>
        public string gpcType { get; set; }

        /// <summary>
        /// 关键词
        /// </summary>
        public string keyword { get; set; }

        /// <summary>
        /// 备用字段. 保留字段，暂为空
        /// </summary>
        public string qs { get; set; }

        /// <summary>
        /// 商品长（单位：毫米）
        /// </summary>
        public string width { get; set; }

        /// <summary>
        /// 商品宽（单位：毫米）
        /// </summary>
        public string hight { get; set; }

        /// <summary>
        /// 商品高（单位：毫米）
        /// </summary>
        public string depth { get; set; }

        /// <summary>
        /// 商品毛重（单位：千克）参考值
        /// </summary>
        public string gw { get; set; }

        /// <summary>
        /// 商品净重（单位：千克）参考值
        /// </summary>
        public string nw { get; set; }

        /// <summary>
        /// 商品描述.
        /// </summary>
        public string description { get; set; }
    }
}
