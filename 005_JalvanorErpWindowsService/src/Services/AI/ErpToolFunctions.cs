/*
 * Exposes ERP lookups and a deferred purchase-order request as methods that a language model can
 * call as tools, with the Description attributes giving the text the model sees for each tool and
 * parameter. Each lookup builds a query parameter object through ModelCreator, runs the
 * synchronous data-access call on the thread pool, keeps only the first page of ten rows, and
 * returns a JSON string. Exceptions are caught and returned as JSON too, so the model receives a
 * failure message instead of a thrown error. CreatePurchaseOrder writes nothing to the ERP: it
 * validates the lines, registers an AiPendingAction in the shared store, and records it on this
 * instance. IntentRouter matches the user's message against an ordered list of regular expressions
 * and returns a routing hint for the first rule that matches.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Jalvanor.Erp.Dals;
using Jalvanor.Erp.Models.Common.Interfaces;
using Jalvanor.Erp.Models.Params;
using Jalvanor.Erp.Models.InputParams;

namespace Jalvanor.Erp.Windows.Service.Services.AI
{
    /// <summary>
    /// ERP 工具方法集合 — 通过 Description 属性自动转换为 AI Function Calling tool
    /// 类似 Spring Boot 中标注 @Tool 的方法
    /// </summary>
    public class ErpToolFunctions
    {
        /// <summary>
        /// The collaborators are assigned once in the constructor and never replaced, so every tool
        /// call on this instance uses the same data-access objects and the same current user.
        /// </summary>
        private readonly GoodsBaseinfoDal GoodsDal;
        private readonly SupplierDal SupplierDalInstance;
        private readonly TradePurchaseDal PurchaseDal;
        private readonly ModelCreatorService ModelCreator;
        private readonly AiPendingActionStore PendingActionStore;
        private readonly ICurrentUser CurrentUser;

        /// <summary>
        /// 工具调用事件 — 每次 AI 调用工具时触发
        /// </summary>
        public event System.Action<ToolCallInfo> OnToolCallStarted;
        public event System.Action<ToolCallInfo> OnToolCallCompleted;

        /// <summary>
        /// 本次对话中工具生成的可跳转/可下载页面链接 — 由 AiChatService 在工具调用后收集
        /// </summary>
        public List<PageLink> GeneratedLinks { get; } = new List<PageLink>();

        /// <summary>
        /// 本次对话中生成的待确认写操作（如创建采购单） — 用户确认后才真正执行
        /// </summary>
        public List<AiPendingAction> PendingActions { get; } = new List<AiPendingAction>();

        public ErpToolFunctions(GoodsBaseinfoDal goodsDal, SupplierDal supplierDal, TradePurchaseDal purchaseDal,
            ModelCreatorService modelCreator, AiPendingActionStore pendingActionStore, ICurrentUser currentUser)
        {
            GoodsDal = goodsDal;
            SupplierDalInstance = supplierDal;
            PurchaseDal = purchaseDal;
            ModelCreator = modelCreator;
            PendingActionStore = pendingActionStore;
            CurrentUser = currentUser;
        }

        /// <summary>
        /// Returns a JSON string in every case. A null keyword is searched as an empty string. The
        /// shape differs by outcome: no rows gives count 0 and an empty items array, rows give
        /// totalCount and items, and an exception gives success false with the exception message.
        /// </summary>
        [Description("搜索ERP系统中的商品/药品信息。当用户提到「查商品」「找药品」「商品编码」「有没有XX药」「XX多少钱」等场景时使用。输入关键词（商品名、编码、通用名、厂家均可），返回匹配的商品列表，包含商品编码(goodCode)、名称、规格、厂家、售价、库存数量。创建采购单前必须先调用此工具确认商品编码。")]
        public async Task<string> SearchGoods([Description("商品名称、编码、通用名或厂家关键词（如: 阿莫西林、6901234、石药集团）")] string keyword)
        {
            try
            {
                var param = ModelCreator.Create<GetGoodsBaseinfoListParam>();
                param.Keyword = keyword ?? "";
                // Only page 1 with 10 rows is requested, so totalCount in the reply can be larger
                // than the number of items returned.
                param.PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 10 };

                // The data-access call is synchronous; Task.Run moves it off the caller's thread
                // so the method can be awaited.
                var result = await Task.Run(() => GoodsDal.GetGoodsBaseinfoListNoImage(param));

                // An empty result still reports success true. This lets the model tell "no match"
                // apart from a failed query, which reports success false.
                if (result == null || result.Values == null || !result.Values.Any())
                {
                    return JsonSerializer.Serialize(new
                    {
                        success = true,
                        message = $"未找到与\"{keyword}\"匹配的商品",
                        count = 0,
                        items = new object[] { }
                    });
                }

                // Projects each row to camelCase fields, the names that the other tools'
                // descriptions tell the model to reuse. The State enum is sent as its name, not
                // its number.
                var items = result.Values.Select(g => new
                {
                    goodCode = g.GoodCode,
                    goodName = g.GoodName,
                    productName = g.ProductName,
                    spec = g.Spec,
                    factory = g.Factory,
                    unit = g.Unit,
                    salePrice = g.SalePrice,
                    lastBuyinPrice = g.LastBuyinPrice,
                    stockQuantity = g.StockQuantity,
                    aprvno = g.Aprvno,
                    state = g.State.ToString()
                }).ToList();

                var resultObj = new
                {
                    success = true,
                    totalCount = result.TotalCount,
                    items = items
                };

                return JsonSerializer.Serialize(resultObj);
            }
            catch (System.Exception ex)
            {
                return JsonSerializer.Serialize(new { success = false, message = ex.Message });
            }
        }

        [Description("搜索ERP系统中的供货商信息。当用户提到「供货商」「供应商」「配送商」「从哪家进货」等场景时使用。返回供货商ID(supplierId)、名称、联系人、电话。创建采购单前必须先调用此工具获取supplierId。")]
        public async Task<string> SearchSupplier([Description("供货商名称关键词")] string keyword)
        {
            try
            {
                var param = ModelCreator.Create<GetSupplierParam>();
                param.Keyword = keyword ?? "";
                param.PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 10 };

                var result = await Task.Run(() => SupplierDalInstance.GetSupplierList(param));

                if (result == null || result.Values == null || !result.Values.Any())
                {
                    return JsonSerializer.Serialize(new
                    {
                        success = true,
                        message = $"未找到与\"{keyword}\"匹配的供货商",
                        count = 0,
                        items = new object[] { }
                    });
                }

                var items = result.Values.Select(s => new
                {
                    supplierId = s.Id.ToString(),
                    supplierCode = s.SupplierCode,
                    supplierName = s.SupplierName,
                    company = s.CompanyName,
                    contactPerson = s.ContactPerson,
                    contactPhone = s.ContactPersonPhone,
                    status = s.DataStatus.ToString()
                }).ToList();

                return JsonSerializer.Serialize(new
                {
                    success = true,
                    totalCount = result.TotalCount,
                    items = items
                });
            }
            catch (System.Exception ex)
            {
                return JsonSerializer.Serialize(new { success = false, message = ex.Message });
            }
        }

        [Description("发起创建采购订单（生成确认卡片，不会直接创建）。当用户说「下采购单」「采购XX」「向XX进货」「订货」时使用。前置条件: 必须先调用SearchSupplier获取supplierId，再调用SearchGoods获取goodCode。参数: 供货商ID、供货商名称、商品明细JSON数组(每项含goodCode/goodName/quantity/price)。调用成功只代表已生成待确认卡片，必须等用户在界面上点击「确认执行」后系统才会真正创建采购单（未审核状态，走正常审核流程）。返回 pendingConfirmation=true 时，请告知用户核对卡片信息并确认，不要声称采购单已创建。")]
        public async Task<string> CreatePurchaseOrder(
            [Description("供货商ID（从SearchSupplier结果的supplierId字段获取）")] string supplierId,
            [Description("供货商名称")] string supplierName,
            [Description("商品明细JSON数组，每项: {goodCode, goodName, quantity, price(可选), batchNo(可选), unit(可选), spec(可选)}")] string detailsJson)
        {
            try
            {
                // Matching is case-insensitive, so the model's camelCase keys such as goodCode
                // bind to the PascalCase properties. Malformed JSON throws and is answered by the
                // catch block below. A literal JSON null gives a null list, which the next check
                // rejects.
                var details = JsonSerializer.Deserialize<List<OrderDetailInput>>(detailsJson,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                // The checks run in order and the first one that fails ends the call, so only one
                // problem is reported at a time.
                if (details == null || !details.Any())
                {
                    return JsonSerializer.Serialize(new { success = false, message = "商品明细不能为空" });
                }

                // 校验所有明细均有 goodCode（防止 AI 填入商品名称）
                if (details.Any(d => string.IsNullOrWhiteSpace(d.GoodCode)))
                {
                    return JsonSerializer.Serialize(new
                    {
                        success = false,
                        message = "存在缺少 goodCode 的明细，请先调用 SearchGoods 确认商品编码"
                    });
                }

                // A line with no quantity field deserializes to 0 and is rejected here. A missing
                // price stays at 0 and passes the price check.
                if (details.Any(d => d.Quantity <= 0))
                {
                    return JsonSerializer.Serialize(new { success = false, message = "商品数量必须大于 0" });
                }

                if (details.Any(d => d.Price < 0))
                {
                    return JsonSerializer.Serialize(new { success = false, message = "商品单价不能为负数" });
                }

                // 生成待确认卡片 — 只做参数校验，绝不直接创建单据（审核流程必须由用户人工触发，确保 AI 不能绕过）
                var totalAmt = details.Sum(d => d.Quantity * d.Price);

                // The payload holds the supplier and every line as given. It is serialized into
                // the pending action so the order can be built later, when the user confirms.
                var payload = new AiPurchasePayload
                {
                    SupplierId = supplierId,
                    SupplierName = supplierName,
                    Items = details.Select(d => new AiPurchasePayloadItem
                    {
                        GoodCode = d.GoodCode,
                        GoodName = d.GoodName,
                        Quantity = d.Quantity,
                        Price = d.Price,
                        BatchNo = d.BatchNo,
                        Unit = d.Unit,
                        Spec = d.Spec
                    }).ToList()
                };

                var summaryLines = new List<string>
                {
                    $"供货商: {supplierName}"
                };
                // Each summary line reads like "name [code] × 3box @ ¥12.50 = ¥37.50". The unit is
                // appended only when present, and N2 formats amounts with two decimals using the
                // current culture's separators.
                summaryLines.AddRange(details.Select(d => $"{d.GoodName} [{d.GoodCode}] × {d.Quantity}{(string.IsNullOrEmpty(d.Unit) ? "" : d.Unit)} @ ¥{d.Price:N2} = ¥{d.Quantity * d.Price:N2}"));

                // ActionType names the kind of deferred operation. The creator and tenant come
                // from the current user, and a null user Id is stored as an empty string.
                var pendingAction = new AiPendingAction
                {
                    ActionType = "CreatePurchaseOrder",
                    Title = "创建采购订单",
                    SummaryLines = summaryLines,
                    Amount = totalAmt,
                    PayloadJson = JsonSerializer.Serialize(payload),
                    CreatorUserId = CurrentUser.Id?.ToString() ?? "",
                    TenantId = CurrentUser.TenantId
                };

                // Registration in the store comes before the reply, which returns the action's Id.
                // Adding the action to PendingActions also exposes it to whoever reads this
                // instance after the tool call.
                PendingActionStore.Register(pendingAction);
                PendingActions.Add(pendingAction);

                // pendingConfirmation true and the message tell the model that only a confirmation
                // card exists; nothing has been created yet.
                return JsonSerializer.Serialize(new
                {
                    success = true,
                    pendingConfirmation = true,
                    pendingActionId = pendingAction.Id,
                    supplierName = supplierName,
                    itemCount = details.Count,
                    totalAmount = totalAmt,
                    message = "已生成采购单确认卡片（尚未创建）。请提醒用户核对供货商、商品、数量与金额，在卡片上点击「确认执行」后系统才会创建采购单并进入正常审核流程；用户也可以点击「取消」放弃。"
                });
            }
            catch (System.Exception ex)
            {
                return JsonSerializer.Serialize(new { success = false, message = $"生成采购单确认卡片失败: {ex.Message}" });
            }
        }

        [Description("查询采购订单列表。当用户说「查采购单」「最近的采购」「XX的订单」「这周进了什么货」时使用。支持按关键词(订单号/供货商名)、日期范围筛选。返回订单编号、供货商、总金额、审核状态及页面链接。")]
        public async Task<string> QueryPurchaseOrders(
            [Description("搜索关键词，如订单号或供货商名称（可为空）")] string keyword,
            [Description("开始日期，格式 yyyy-MM-dd（可为空）")] string startDate,
            [Description("结束日期，格式 yyyy-MM-dd（可为空）")] string endDate)
        {
            try
            {
                var param = ModelCreator.Create<GetPurchaseMainParam>();
                param.Keyword = keyword ?? "";
                param.PagerInfo = new Models.PagerInfo { PageIndex = 1, PageSize = 10 };

                // Dates are parsed with the current culture. A null, empty or unparsable string
                // leaves that bound unset instead of failing the call. A date-only value parses to
                // midnight of that day.
                if (System.DateTime.TryParse(startDate, out var start))
                {
                    param.StartTime = start;
                }
                if (System.DateTime.TryParse(endDate, out var end))
                {
                    param.EndTime = end;
                }

                var result = await Task.Run(() => PurchaseDal.GetPurchaseMainList(param));

                if (result == null || result.Values == null || !result.Values.Any())
                {
                    return JsonSerializer.Serialize(new
                    {
                        success = true,
                        message = "未找到匹配的采购订单",
                        count = 0,
                        items = new object[] { }
                    });
                }

                var items = result.Values.Select(o => new
                {
                    orderNo = o.OrderNo,
                    orderTime = o.OrderTime.ToString("yyyy-MM-dd HH:mm"),
                    supplierName = o.SupplierName,
                    totalAmt = o.TotalAmt,
                    auditStatus = o.AuditStatus.ToString(),
                    creatorName = o.CreatorName
                }).ToList();

                return JsonSerializer.Serialize(new
                {
                    success = true,
                    totalCount = result.TotalCount,
                    items = items
                });
            }
            catch (System.Exception ex)
            {
                return JsonSerializer.Serialize(new { success = false, message = ex.Message });
            }
        }

        [Description("查询商品库存信息。当用户说「库存多少」「还有没有XX」「XX还剩多少」「盘点」时使用。输入商品名称或编码关键词，返回各门店的当前库存数量、批号、效期、售价等详细信息。")]
        public async Task<string> QueryInventory([Description("商品名称或编码关键词")] string keyword)
        {
            // Delegates to SearchGoods, so the reply has exactly the same shape and ten-row limit
            // as a goods search.
            return await this.SearchGoods(keyword);
        }

        /// <summary>
        /// The deserialization target for one detail line. GoodCode and GoodName default to empty
        /// strings, so a missing goodCode is caught by the whitespace check instead of surfacing as
        /// null. BatchNo, Unit and Spec stay null when absent.
        /// </summary>
        private class OrderDetailInput
        {
            public string GoodCode { get; set; } = "";
            public string GoodName { get; set; } = "";
            public int Quantity { get; set; }
            public decimal Price { get; set; }
            public string BatchNo { get; set; }
            public string Unit { get; set; }
            public string Spec { get; set; }
        }
    }

    /// <summary>
    /// 意图路由器 — 在调用 AI 大模型之前先根据关键词直接判断工具
    /// 模拟 SpringAI 的 tool selection，减少模型自由度
    /// </summary>
    public static class IntentRouter
    {
        /// <summary>
        /// The rules are tried in list order and the first match wins, so the aggregation rule
        /// comes first. For example, "统计库存" matches 统计 in the first rule before the inventory rule
        /// ever sees 库存. Likewise, "下采购单" reaches the create-order rule before the looser 采购 rule
        /// further down.
        /// </summary>
        private static readonly List<IntentRule> Rules = new List<IntentRule>
        {
            // ===== 统计 / 聚合类 → 由关键词搜索转为 SQL 查询 =====
            new IntentRule
            {
                // IgnoreCase only affects Latin letters in the patterns, such as SOP. The Chinese
                // keywords match exactly as written.
                Pattern = new System.Text.RegularExpressions.Regex(@"(总价值|总金额|总成本|总库存|品种数|多少个品种|一共|合计|汇总|统计|排名|排行|前十|前\d+|最多|最少|卖得最好|销量|销售额|营业额|过期|近效期|效期预警|平均|环比|同比)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 统计/聚合类数据问题。关键词搜索工具无法回答此类问题, 请先调用 GetDatabaseSchema 了解表结构, 再调用 QueryDatabase 执行单条只读 SELECT 聚合查询(SUM/COUNT/GROUP BY), 基于结果作答]"
            },
            // 搜索商品
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(查|搜|找|有没有|哪些|什么).{0,10}(商品|药品|药|货|产品|东西)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户要搜索商品，优先调用 SearchGoods 工具]"
            },
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(商品|药品).{0,5}(编码|代码|条码)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户要查询商品编码，优先调用 SearchGoods 工具]"
            },
            // 查询库存
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(库存|存货|还有多少|还剩|剩余|盘点)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户要查询库存，优先调用 QueryInventory 工具]"
            },
            // 搜索供货商
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(供货商|供应商|配送商|配送公司|进货渠道)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户要查询供货商，优先调用 SearchSupplier 工具]"
            },
            // 创建采购单
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(下|创建|新建|开).{0,5}(采购单|采购订单|进货单|订单|订货)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户要创建采购单。请先确认供货商和商品信息，需要依次调用 SearchSupplier + SearchGoods + CreatePurchaseOrder]"
            },
            // 查采购单
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(查|看|搜).{0,5}(采购单|采购订单|进货单)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户要查询采购单，优先调用 QueryPurchaseOrders 工具]"
            },
            // 采购相关（模糊）
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(采购|进货|进了什么货)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户在询问采购相关信息，根据上下文判断是要查询还是创建采购单]"
            },
            // 知识库检索 — 只匹配文档/制度类词汇
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(制度|规程|手册|政策|流程|规定|操作指南|SOP)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户在询问内部文档/制度，优先使用 SearchKnowledgeBase 工具从知识库检索]"
            },
            // 价格查询
            new IntentRule
            {
                Pattern = new System.Text.RegularExpressions.Regex(@"(多少钱|什么价|售价|进价|零售价|批发价|价格)", System.Text.RegularExpressions.RegexOptions.IgnoreCase),
                SystemHint = "[意图: 用户在询问价格，优先调用 SearchGoods 工具获取商品价格信息]"
            }
        };

        /// <summary>
        /// 匹配用户意图，返回系统级路由提示（可拼接到 System Prompt）
        /// </summary>
        public static string? TryRoute(string userMessage)
        {
            // Blank messages and messages longer than 200 characters get no hint and go to the
            // model unrouted.
            if (string.IsNullOrWhiteSpace(userMessage) || userMessage.Length > 200)
                return null;

            foreach (var rule in Rules)
            {
                // Returns as soon as one pattern matches, so at most one hint is produced per
                // message even when several rules would match.
                if (rule.Pattern.IsMatch(userMessage))
                {
                    return rule.SystemHint;
                }
            }

            // Null means no rule matched, and the caller adds no routing hint.
            return null;
        }

        /// <summary>
        /// Holds one routing rule: the pattern tested against the raw user message and the hint
        /// text returned when it matches.
        /// </summary>
        private class IntentRule
        {
            public System.Text.RegularExpressions.Regex Pattern { get; set; }
            public string SystemHint { get; set; }
        }
    }
}
