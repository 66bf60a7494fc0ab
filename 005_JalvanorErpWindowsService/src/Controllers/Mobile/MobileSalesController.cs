/*
 * Serves read-only retail sale documents to mobile clients over two bearer-protected GET endpoints
 * backed by TradeSaleDal: one returns a single document with its lines by order number, the other
 * a filtered page of headers. Both methods shape DAL rows into the MobileSale* types at the
 * bottom, turning sale and pay type enums into Chinese labels with identical switches, so a label
 * change has to be made in both places. Every outcome, errors included, goes back as HTTP 200 with
 * the real result in the body's Code (200, 400, 404 or 500), so clients must read Code rather than
 * the HTTP status.
 */
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Enums;
using Jalvanor.Erp.Models.Params.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace Jalvanor.Erp.Windows.Service.Controllers.Mobile
{
    /// <summary>
    /// 移动端门店-零售-零售单 API
    /// </summary>
    [ApiController]
    [Route("api/mobile/sales")]
    [Authorize(AuthenticationSchemes = "Bearer")]
    public class MobileSalesController : ControllerBase
    {
        private readonly TradeSaleDal SaleDal;
        /// <summary>
        /// Only dependency, supplied by dependency injection; a null DAL fails at construction
        /// instead of on the first request.
        /// </summary>
        public MobileSalesController(TradeSaleDal saleDal) => SaleDal = saleDal ?? throw new ArgumentNullException(nameof(saleDal));

        /// <summary>
        /// 根据单号获取零售单详情（主表+明细）
        /// </summary>
        [HttpGet("{orderNo}")]
        public IActionResult GetDetail(string orderNo)
        {
            // Any exception from the DAL or the mapping ends in the catch below and becomes a Code
            // 500 body, never an HTTP error.
            try
            {
                // Blank or whitespace-only numbers stop here, before any DAL call.
                if(string.IsNullOrWhiteSpace(orderNo))
                {
                    // HTTP status stays 200; the 400 exists only in the body.
                    return Ok(new MobileApiResult { Code = 400, Message = "单号不能为空" });
                }
                // The header is found through the list query's Keyword filter with a page size of
                // 1, so whichever row the DAL returns first for that keyword is used as the
                // document.
                var mainResult = SaleDal.GetSaleMainList(new BaseGetParam
                {
                    Keyword = orderNo,
                    PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 1 }
                });
                // An empty result page gives null here and leads to the Code 404 body.
                var main = mainResult.Values.FirstOrDefault();
                if(main == null)
                {
                    return Ok(new MobileApiResult { Code = 404, Message = "单据不存在" });
                }
                // Lines are fetched by the route's order number in one page of 500, so a document
                // with more than 500 lines comes back with only the first 500.
                var detailResult = SaleDal.GetSaleDetailList(new BaseGetOrderDetailParam
                {
                    OrderNo = orderNo,
                    PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 500 }
                });
                // Null strings from the DAL become "", and an enum value without a case falls back
                // to its name. A line with TotalAmt of 0 or less has its amount recomputed as
                // Quantity * Price, so 3 at 12.50 gives 37.50. Remark is filled here but
                // CreatorName is not, so it stays "" in detail responses.
                var detail = new MobileSaleDetail
                {
                    Main = new MobileSaleMain
                    {
                        Id = main.Id.ToString(),
                        OrderNo = main.OrderNo ?? string.Empty,
                        OrderTime = main.OrderTime,
                        TotalAmt = main.TotalAmt,
                        CashierName = main.CashierName ?? string.Empty,
                        SaleTypeName = main.SaleType switch
                        {
                            SaleType.Cashier => "收银",
                            SaleType.Prescription => "处方销售",
                            SaleType.Points => "积分兑换",
                            _ => main.SaleType.ToString()
                        },
                        SaleTypeCode = (int)main.SaleType,
                        PayTypeName = main.PayType switch
                        {
                            PayType.Cash => "现金",
                            PayType.Member => "会员卡",
                            PayType.Qrcode => "收款码",
                            PayType.Insurance => "医保",
                            PayType.Bankpay => "银行卡",
                            PayType.Other => "其它",
                            _ => main.PayType.ToString()
                        },
                        IsReturned = main.IsReturned,
                        MemberNo = main.MemberNo ?? string.Empty,
                        Remark = main.Remark ?? string.Empty
                    },
                    Lines = detailResult.Values.Select(d => new MobileSaleLine
                    {
                        GoodCode = d.GoodCode ?? string.Empty,
                        GoodName = d.GoodName ?? string.Empty,
                        Specification = d.Spec ?? string.Empty,
                        Unit = d.GoodsUnit ?? string.Empty,
                        BatchNo = d.BatchNo ?? string.Empty,
                        Quantity = d.Quantity,
                        Price = d.Price,
                        TotalAmt = d.TotalAmt > 0 ? d.TotalAmt : d.Quantity * d.Price,
                        ManufacturerName = d.Factory ?? string.Empty
                    }).ToList()
                };
                // Success sets only Code and Data; Message is left unset.
                return Ok(new MobileApiResult<MobileSaleDetail>
                {
                    Code = 200,
                    Data = detail
                });
            }
            catch(Exception ex)
            {
                // The exception's message text is appended to the Chinese prefix and sent to the
                // client as is.
                return Ok(new MobileApiResult { Code = 500, Message = "获取详情失败: " + ex.Message });
            }
        }

        /// <summary>
        /// 获取零售单列表（主表数据）
        /// </summary>
        [HttpGet("list")]
        public IActionResult GetList(
            [FromQuery] string? keyword,
            [FromQuery] DateTime? startDate,
            [FromQuery] DateTime? endDate,
            [FromQuery] int pageIndex = 1,
            [FromQuery] int pageSize = 20)
        {
            try
            {
                // A missing keyword becomes an empty string. The dates and paging values go to the
                // DAL unchanged, with no bounds or ordering check in this method.
                var pagerParam = new BaseGetParam
                {
                    Keyword = keyword ?? string.Empty,
                    StartTime = startDate,
                    EndTime = endDate,
                    PagerInfo = new Models.PagerInfo
                    {
                        PageIndex = pageIndex,
                        PageSize = pageSize
                    }
                };
                var queryResult = SaleDal.GetSaleMainList(pagerParam);
                // Each row is mapped the same way as the header in GetDetail, except that
                // CreatorName is filled and Remark is not.
                return Ok(new MobileApiResult<MobilePagedData<MobileSaleMain>>
                {
                    Code = 200,
                    Data = new MobilePagedData<MobileSaleMain>
                    {
                        Items = queryResult.Values.Select(x => new MobileSaleMain
                        {
                            Id = x.Id.ToString(),
                            OrderNo = x.OrderNo ?? string.Empty,
                            OrderTime = x.OrderTime,
                            TotalAmt = x.TotalAmt,
                            CashierName = x.CashierName ?? string.Empty,
                            SaleTypeName = x.SaleType switch
                            {
                                SaleType.Cashier => "收银",
                                SaleType.Prescription => "处方销售",
                                SaleType.Points => "积分兑换",
                                _ => x.SaleType.ToString()
                            },
                            SaleTypeCode = (int)x.SaleType,
                            PayTypeName = x.PayType switch
                            {
                                PayType.Cash => "现金",
                                PayType.Member => "会员卡",
                                PayType.Qrcode => "收款码",
                                PayType.Insurance => "医保",
                                PayType.Bankpay => "银行卡",
                                PayType.Other => "其它",
                                _ => x.PayType.ToString()
                            },
                            IsReturned = x.IsReturned,
                            MemberNo = x.MemberNo ?? string.Empty,
                            CreatorName = x.CreatorName ?? string.Empty
                        }).ToList(),
                        Total = (int)queryResult.TotalCount,
                        PageIndex = pageIndex,
                        PageSize = pageSize
                    }
                });
            }
            catch(Exception ex)
            {
                // Same error shape as GetDetail, with a different message prefix.
                return Ok(new MobileApiResult { Code = 500, Message = "获取失败: " + ex.Message });
            }
        }
    }

    /// <summary>
    /// 零售单详情
    /// </summary>
    public class MobileSaleDetail
    {
        /// <summary>
        /// Both start non-null, so a serialized detail always has a Main object and a Lines array.
        /// </summary>
        public MobileSaleMain Main { get; set; } = new();
        public List<MobileSaleLine> Lines { get; set; } = new();
    }

    /// <summary>
    /// 零售单明细行
    /// </summary>
    public class MobileSaleLine
    {
        public string GoodCode { get; set; } = string.Empty;
        public string GoodName { get; set; } = string.Empty;
        public string Specification { get; set; } = string.Empty;
        public string Unit { get; set; } = string.Empty;
        public string BatchNo { get; set; } = string.Empty;
        public string ManufacturerName { get; set; } = string.Empty;
        public int Quantity { get; set; }
        public decimal Price { get; set; }
        /// <summary>
        /// In GetDetail this is the stored amount when it is positive, and otherwise quantity times
        /// price.
        /// </summary>
        public decimal TotalAmt { get; set; }
    }

    /// <summary>
    /// 零售单（移动端简化模型）
    /// </summary>
    public class MobileSaleMain
    {
        public string Id { get; set; } = string.Empty;
        public string OrderNo { get; set; } = string.Empty;
        public DateTime OrderTime { get; set; }
        public decimal TotalAmt { get; set; }
        public string CashierName { get; set; } = string.Empty;
        public string SaleTypeName { get; set; } = string.Empty;
        public string PayTypeName { get; set; } = string.Empty;
        /// <summary>
        /// Numeric value of the sale type enum, sent next to SaleTypeName so clients can branch
        /// without parsing the label.
        /// </summary>
        public int SaleTypeCode { get; set; }
        public bool IsReturned { get; set; }
        public string MemberNo { get; set; } = string.Empty;
        /// <summary>
        /// Only GetList sets this; detail responses leave it "".
        /// </summary>
        public string CreatorName { get; set; } = string.Empty;
        /// <summary>
        /// Only GetDetail sets this; list responses leave it "".
        /// </summary>
        public string Remark { get; set; } = string.Empty;
    }
}
