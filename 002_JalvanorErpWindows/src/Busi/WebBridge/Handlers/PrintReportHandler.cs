/*
 * Serves a web-bridge print request. It picks a FastReport template, fills it with data fetched
 * through web API requests for the named module, and then opens the designer, sends the report to
 * the printer or shows a preview. Handle puts the host into native dialog mode when the host
 * supports it. HandleInternal validates the input, resolves and loads the template, and calls
 * BindReportData, which dispatches on the module name to one binder per module. Each business
 * binder fetches a print DTO reply by order numbers or data ids and registers a main source, plus
 * a detail source filtered to the matching main row for order-style modules. Each checked failure
 * shows a warning box and returns null, and a completed design, print or preview returns Printed
 * set to true.
 */
using FastReport;
using Jalvanor.Erp.Models.Common.Definitions;
using Jalvanor.Erp.Models.Common.Logging;
using Jalvanor.Erp.Models.WebBridge;
using Jalvanor.Erp.Windows.Busi.WebBridge.Helpers;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Forms;
using Jalvanor.Erp.CommonUtils.Logging;

namespace Jalvanor.Erp.Windows.Busi.WebBridge.Handlers
{
    /// <summary>
    /// 打印报表（FastReport 原生对话框适配版）
    /// 操作流程：前台指定 Module → 获取模板 → 加载模板 → 调用 WebApi → 绑定数据 → 打印/预览/设计
    /// </summary>
    public class PrintReportHandler : WebBridgeActionHandler<PrintReportInput, PrintReportResult>
    {
        /// <summary>
        /// Identifies the action this handler answers, taken from the shared BridgeActions
        /// constants rather than a literal here.
        /// </summary>
        public override string ActionName => BridgeActions.PrintReport;

        protected override PrintReportResult Handle(PrintReportInput input, IShellHost owner)
        {
            // Only an owner that implements INativeDialogHost is switched into native dialog mode.
            // For any other owner the cast yields null, and both the enter call and the exit call
            // are skipped through the null-conditional operator.
            var dialogHost = owner as INativeDialogHost;
            dialogHost?.EnterNativeDialogMode();
            // The finally block pairs the exit call with the enter call on every path out of
            // HandleInternal. That covers the early null returns after a warning box and any
            // exception thrown while loading the template or showing the report dialogs.
            try
            {
                return HandleInternal(input, owner);
            }
            finally
            {
                dialogHost?.ExitNativeDialogMode();
            }
        }

        /// <summary>
        /// Returns null after showing a warning for each problem it detects. Once the report has
        /// been designed, printed or previewed, it returns a result with Printed set to true.
        /// Callers therefore tell "nothing done" from "done" by null rather than by the flag.
        /// </summary>
        private PrintReportResult HandleInternal(PrintReportInput input, IShellHost owner)
        {
            var logger = AppLoggerFactory.Logger;
            // This log line runs before the null check, so every access uses ?. and null lists
            // fall back to an empty list. string.Join then yields empty text instead of throwing.
            // For example, OrderNos ["A1","A2"] with DataIds null logs "OrderNos=A1,A2, DataIds=".
            logger.Info("Print", $"收到打印请求: Module={input?.ModuleName}, Operation={input?.Operation}, OrderNos={string.Join(",", input?.OrderNos ?? new List<string>())}, DataIds={string.Join(",", input?.DataIds ?? new List<string>())}");

            //参数验证
            if (input == null)
            {
                logger.Warning("Print", "打印参数为空");
                System.Windows.Forms.MessageBox.Show("打印参数为空。", "提示",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                // Returns null rather than a result with Printed false, so the caller only sees
                // that nothing was printed.
                return null;
            }
            if (string.IsNullOrWhiteSpace(input.ModuleName))
            {
                logger.Warning("Print", "未指定打印模块名称");
                System.Windows.Forms.MessageBox.Show("未指定打印模块名称。", "提示",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            //获取模板文件名（前台指定 > 默认值，通过WebAPI获取默认模板）
            string templateFile;
            // An explicit template name from the caller takes priority. The default-template web
            // API is queried only when that name is null, empty or whitespace, and the query is
            // keyed by the module name alone.
            if (!string.IsNullOrWhiteSpace(input.TemplateFileName))
            {
                templateFile = input.TemplateFileName;
            }
            else
            {
                //通过WebAPI获取默认打印模板
                var defaultTemplate = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetDefaultPrintTemplateRequest().Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintTemplateInput
                {
                    ModuleName = input.ModuleName
                });
                // A null reply and a reply with Found set to false are treated alike: no default
                // template is configured for this module.
                if (defaultTemplate == null || !defaultTemplate.Found)
                {
                    logger.Warning("Print", $"未设置默认打印模板: Module={input.ModuleName}");
                    System.Windows.Forms.MessageBox.Show("未设置默认打印模板。", "提示",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return null;
                }
                templateFile = defaultTemplate.TemplateFileName;
            }
            // The caller's name already passed the blank test above, so this check can only fail
            // for a default-template reply that reports Found but carries an empty or whitespace
            // file name.
            if (string.IsNullOrWhiteSpace(templateFile))
            {
                logger.Warning("Print", "打印模板文件名为空");
                System.Windows.Forms.MessageBox.Show("打印模板文件名为空。", "提示",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }
            // A null path from GetTemplatePath means the file could not be resolved. The warning
            // box then includes the raw template file name that was looked up.
            var templatePath = ReportDataBindHelper.GetTemplatePath(templateFile);
            if (templatePath == null)
            {
                logger.Warning("Print", $"未找到打印模板文件: {templateFile}");
                System.Windows.Forms.MessageBox.Show("未找到打印模板文件: " + templateFile, "提示",
                    System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }
            logger.Info("Print", $"加载模板: {templatePath}");

            //加载模板
            using (var report = new FastReport.Report())
            {
                //设置语言包
                ReportDataBindHelper.InitReportLanguage(report);
                //加载模板
                report.Load(templatePath);
                // When an operator name is supplied, it is written into the template's 登录人
                // parameter. Any exception from this step is swallowed, and processing continues
                // with the report as loaded but without the operator name.
                try
                {
                    if (!string.IsNullOrEmpty(input.OperatorName))
                    {
                        report.SetParameterValue("登录人", input.OperatorName);
                    }
                }
                catch
                {
                    // ignore
                }

                //如果指定了打印机，设置打印机名称
                if (!string.IsNullOrWhiteSpace(input.PrinterName))
                {
                    // Only a non-blank printer name overrides the printer in PrintSettings.
                    // Otherwise the setting from the loaded template stays in effect.
                    report.PrintSettings.Printer = input.PrinterName;
                }

                //执行模板操作预览、打印、设计模板
                var operation = (input.Operation ?? "preview").ToLower().Trim();
                // Operation is lower-cased and trimmed, and null is taken as "preview". So "
                // Design " and "DESIGN" both open the designer. Anything other than design or
                // print, including "reprint" and unknown words, falls to the preview branch and
                // ends in Show.
                if (operation == "design")
                {
                    //设计模式需绑定样本数据，否则数据源列表为空
                    BindReportData(report, input);
                    // The designer opens whatever BindReportData returned. With no ids, or for a
                    // module the dispatcher does not know, it opens without those data sources.
                    // The unknown-module case first shows its own warning box.
                    report.Design();
                    // Printed is reported true once Design returns, whatever was or was not done
                    // in the designer.
                    return new PrintReportResult { Printed = true };
                }

                //主从数据
                if (!BindReportData(report, input))
                {
                    // A false bind covers missing ids, an empty API reply and an unknown module.
                    // In the unknown-module case the user sees two boxes: the unsupported-module
                    // warning from BindReportData and then this no-data warning.
                    logger.Warning("Print", $"没有可以打印的数据: Module={input.ModuleName}");
                    System.Windows.Forms.MessageBox.Show("没有可以打印的数据。", "提示",
                        System.Windows.Forms.MessageBoxButtons.OK,
                        System.Windows.Forms.MessageBoxIcon.Warning);
                    return null;
                }

                //按操作类型执行打印处理
                if (operation == "print")
                    report.Print();
                else //默认预览
                    report.Show();

                // The completion line is logged only on this normal path. Early returns log their
                // own warning instead.
                logger.Info("Print", $"打印完成: Module={input.ModuleName}, Operation={operation}");
                return new PrintReportResult { Printed = true };
            }
        }

        /// <summary>
        /// 从 WebApi 获取数据并绑定到报表
        /// </summary>
        private bool BindReportData(Report report, PrintReportInput input)
        {
            //===============================根据数据类型绑定数据源到报表=============================
            //业务单据类
            if (input.ModuleName == ConstDefinition.PrintTemplateModulePurchase) //采购确认单
                return BindPurchaseData(report, input);
            // Each test compares the module name with a ConstDefinition constant using C# string
            // equality, which is ordinal and case-sensitive. The name must therefore match
            // exactly, and the first match returns that binder's result unchanged.
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleTakeover)//进货单
                return BindTakeoverData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleBuyin)//入库单
                return BindBuyinData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleGoodsFirstApv)//新品首营申请表
                return BindGoodsFirstApvData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleEntpFirstApv)//供应商首营申请表
                return BindEntpFirstApvData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleCleaningInspection)//卫生检查记录
                return BindCleaningInspectionData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleDeviceRegister)//设备信息登记表
                return BindDeviceRegisterData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleDrugRecall)//药品召回记录
                return BindDrugRecallData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleRtnout)//退货单
                return BindRtnoutData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleReject)//拒收单
                return BindRejectData(report, input);
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleSaleReceipt)//零售小票
                return BindSaleReceiptData(report, input);
            //医保类单据
            //医保结算单设计数据源
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleYbReceipt)
                return BindYbReceiptDesignData(report, input);
            //医保退费单设计数据源
            if (input.ModuleName == ConstDefinition.PrintTemplateModuleYbReturnReceipt)
                return BindYbReturnReceiptDesignData(report, input);
            // This point is reached only when no constant matched. The method warns and returns
            // false, and outside design mode the caller then also shows its no-data warning.
            System.Windows.Forms.MessageBox.Show("暂不支持的打印模块: " + input.ModuleName, "提示",
                System.Windows.Forms.MessageBoxButtons.OK,
                System.Windows.Forms.MessageBoxIcon.Warning);
            return false;
        }

        #region 各业务模块数据绑定（FastReport原生对话框适配版）

        /// <summary>
        /// 绑定采购数据到报表
        /// </summary>
        private bool BindPurchaseData(Report report, PrintReportInput input)
        {
            // Order-based modules need at least one order number. A null or empty list returns
            // false before any web API call is made.
            if (input.OrderNos == null || input.OrderNos.Count == 0)
                return false;

            //调用 API 获取打印数据（已组装好的打印 DTO）
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetPurchasePrintDataRequest();
            // All order numbers go out in a single request, and the reply's Main and Detail lists
            // are each registered as a whole.
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByOrderNosInput { OrderNos = input.OrderNos });
            // Only Main is checked here. A null or empty Detail list still proceeds to the detail
            // registration below.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;

            //绑定主单数据
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "OrderNo", "采购单号" }, { "SupplierName", "供应商" }, { "PurchaserName", "采购人" },
                    { "TotalAmt", "合计金额" }, { "OrderTime", "采购时间" }
                });

            //绑定明细数据（按单号与主单建立主从关系）
            ReportDataBindHelper.RegisterDataSource(report, printData.Detail, "明细", "DataDetails",
                "[明细.采购单号]==[主单.采购单号]", false,
                new Dictionary<string, string>
                {
                    { "GoodName", "商品名称" }, { "GoodsUnit", "单位" }, { "Spec", "规格" }, { "OrderNo", "采购单号" },
                    { "Quantity", "数量" }, { "Factory", "生产厂家" }, { "Price", "价格" }, { "TotalAmt", "合计金额" },
                    { "OrderTime", "采购时间" }
                });
            // The detail filter joins on the column name 采购单号, which both dictionaries give to
            // OrderNo. Changing that display name on only one side would leave the filter
            // expression pointing at a column that does not exist.
            return true;
        }

        /// <summary>
        /// 绑定进货单数据到报表
        /// </summary>
        private bool BindTakeoverData(Report report, PrintReportInput input)
        {
            // As in the purchase binder, an empty order list stops here with false. The caller
            // turns that into the no-data warning.
            if (input.OrderNos == null || input.OrderNos.Count == 0)
                return false;

            //主单数据使用Main、明细数据使用Detail接收API接口返回的主从数据
            var outApi = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetTakeoverPrintDataRequest();
            var printToData = outApi.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByOrderNosInput { OrderNos = input.OrderNos });
            // A reply without main rows counts as nothing to print, even if detail rows came back.
            if (printToData == null || printToData.Main == null || printToData.Main.Count == 0)
                return false;

            //绑定主单数据
            ReportDataBindHelper.RegisterDataSource(report, printToData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "OrderNo", "进货单号" }, { "SupplierName", "供应商名称" }, { "PurchaseOrderNo", "订货单号" },
                    { "DaoHuoTime", "到货日期" }, { "TotalAmt", "合计金额" }, { "Remark", "备注" },
                    { "PurchaserName", "采购员" }, { "TakeoverName", "收货员" }, { "SuiHuoTongXingNo", "随货同行单号" }
                });

            //绑定明细数据（按单号与主单建立主从关系）
            ReportDataBindHelper.RegisterDataSource(report, printToData.Detail, "明细", "DataDetails",
                "[明细.进货单号]==[主单.进货单号]", false,
                new Dictionary<string, string>
                {
                    { "OrderNo", "进货单号" }, { "GoodName", "商品名称" }, { "Factory", "生产厂家" }, { "Spec", "规格" },
                    { "RecvQuantity", "数量" }, { "GoodsUnit", "单位" }, { "Price", "价格" }, { "TotalAmt", "合计金额" }
                });
            // The join uses 进货单号, the name both dictionaries map from OrderNo. PurchaseOrderNo is
            // mapped separately to 订货单号 and plays no part in the master-detail filter.
            return true;
        }

        /// <summary>
        /// 绑定入库单数据到报表
        /// </summary>
        private bool BindBuyinData(Report report, PrintReportInput input)
        {
            // Stock-in printing is also keyed by order numbers and returns false when none are
            // given.
            if (input.OrderNos == null || input.OrderNos.Count == 0)
                return false;

            //调用 API 获取打印数据
            var getBuyinReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetBuyinPrintDataRequest();
            var printDataOut = getBuyinReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByOrderNosInput { OrderNos = input.OrderNos });
            // Only the presence of main rows is tested before registration.
            if (printDataOut == null || printDataOut.Main == null || printDataOut.Main.Count == 0)
                return false;

            //绑定主单数据
            ReportDataBindHelper.RegisterDataSource(report, printDataOut.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "OrderNo", "进货单号" }, { "SupplierName", "供应商名称" }, { "PurchaseOrderNo", "订货单号" },
                    { "OrderTime", "入库时间" }, { "PurchaserName", "采购员" }, { "StoreManagerName", "库管员" },
                    { "TotalAmt", "合计金额" }, { "Remark", "备注" }
                });

            //绑定明细数据（按单号与主单建立主从关系）
            ReportDataBindHelper.RegisterDataSource(report, printDataOut.Detail, "明细", "DataDetails",
                "[明细.进货单号]==[主单.进货单号]", false,
                new Dictionary<string, string>
                {
                    { "OrderNo", "进货单号" }, { "GoodName", "商品名称" }, { "Dosform", "剂型" }, { "Spec", "规格" },
                    { "GoodsUnit", "单位" }, { "Aprvno", "批准文号" }, { "Factory", "生产厂家" }, { "BatchNo", "批号" },
                    { "MftDate", "生产日期" }, { "UsefulDate", "有效期" }, { "RecvQuantity", "到货数量" },
                    { "QualifiedQuantity", "合格数量" }, { "VerifyRst", "验收结论" },
                    { "UnQualifiedQuantity", "不合格数量" }, { "UnqlfRsn", "不合格原因" }
                });
            // OrderNo is mapped to 进货单号 here as well, so the detail filter text is identical to
            // the takeover binder's. The main source labels OrderTime as 入库时间 instead of a
            // delivery date.
            return true;
        }

        /// <summary>
        /// 绑定新品首营申请表数据到报表
        /// </summary>
        private bool BindGoodsFirstApvData(Report report, PrintReportInput input)
        {
            // This module is keyed by DataIds rather than order numbers. Its ids are sent to the
            // web API as GoodCodes.
            if (input.DataIds == null || input.DataIds.Count == 0)
                return false;

            //注册主表数据源
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetGoodsFirstApvPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByGoodCodesInput { GoodCodes = input.DataIds });
            // An empty main list returns false, which the caller reports as no printable data.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "GoodCode", "商品码" }, { "RptPersonName", "填报人姓名" }, { "RptDate", "填报日期" },
                    { "GoodName", "通用名" }, { "Spec", "规格" }, { "UsefulTimeLen", "有效期时长" },
                    { "SalePrice", "商品价格" }, { "Aprvno", "批准文号" }, { "Factory", "生产厂家" },
                    { "FactoryAddress", "生产厂家地址" }, { "BusinessView", "业务部门审批意见" },
                    { "BusinessManagerName", "业务部门负责人" }, { "BusinessReportDate", "业务报告日期" },
                    { "QualityView", "质量部门审批意见" }, { "QualityAuditPersonName", "质量管理负责人" },
                    { "QualityAuditDate", "质量审核日期" }, { "ManagerView", "企业负责人审批意见" },
                    { "ManagerPersonName", "主管部门负责人" }, { "ManagerDate", "管理日期" }
                });

            // Only a main source is registered for this form. There is no detail source and no
            // filter expression, since the third string argument is empty.
            return true;
        }

        /// <summary>
        /// 绑定供应商首营申请表数据到报表
        /// </summary>
        private bool BindEntpFirstApvData(Report report, PrintReportInput input)
        {
            // This module is keyed by DataIds, and they are passed on as Ids.
            if (input.DataIds == null || input.DataIds.Count == 0)
                return false;

            //注册主表数据源
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetEntpFirstApvPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByIdsInput { Ids = input.DataIds });
            // A null reply or one without main rows returns false.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "SupplierName", "供应商名称" }, { "LegalRepresentative", "法人代表" },
                    { "EconomicNature", "经济性质" }, { "CocialCreditCode", "统一社会信用代码" },
                    { "CompanyRegisterAddress", "注册地址" }, { "ContactPersonPhone", "电话" },
                    { "BankName", "开户银行" }, { "BankAccount", "银行账号" },
                    { "DrugTradeLicenseCode", "药品经营许可证号" }, { "DrugTradeLicenseValidity", "药品经营许可证有效期至" },
                    { "BusinessScope", "经营范围" }, { "GSPCertify", "GSP认证情况" }, { "IsPostGSP", "通过GSP" },
                    { "GMPCertify", "GMP认证情况" }, { "ContactSalesperson", "联系人/业务员" },
                    { "SalespersonIdCard", "业务员身份证号" }, { "LegalPersonAuthorizationLetter", "法人委托书" },
                    { "BusinessView", "业务部门审批意见" }, { "BusinessManagerName", "业务部门负责人" },
                    { "BusinessReportDate", "业务报告日期" }, { "QualityView", "质量部门审批意见" },
                    { "QualityAuditPersonName", "质量管理负责人" }, { "QualityAuditDate", "质量审核日期" },
                    { "ManagerView", "企业负责人审批意见" }, { "ManagerPersonName", "主管部门负责人" },
                    { "ManagerDate", "管理日期" }, { "Remark", "备注" }
                });

            // A single main source with no detail is enough for this application form.
            return true;
        }

        /// <summary>
        /// 绑定卫生检查记录数据到报表
        /// </summary>
        private bool BindCleaningInspectionData(Report report, PrintReportInput input)
        {
            // The inspection record needs at least one data id.
            if (input.DataIds == null || input.DataIds.Count == 0)
                return false;

            //注册主表数据源
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetCleaningInspectionPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByIdsInput { Ids = input.DataIds });
            // A reply without main rows ends the bind with false.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "InspectionDate", "检查日期" }, { "InspectorName", "检查人" },
                    { "IsHuanJingCleaning", "环境道路" }, { "IsMenChuangCleaning", "门窗玻璃" },
                    { "IsSheBeiCleaning", "设施设备" }, { "IsHuoGuiCleaning", "货柜货架" },
                    { "IsGoodsCleaning", "陈列商品" }, { "IsLengCangGuiCleaning", "冷藏柜" },
                    { "ProcessorName", "负责人" }, { "QualityManagerName", "质量管理员" },
                    { "ProblemsFound", "发现问题" }, { "ProcessingMeasures", "处置措施" },
                    { "ProcessingTime", "处理时间" }, { "Remark", "备注" }
                });

            // The Is… flags are exposed under the names of the areas checked. How they render
            // depends on the template.
            return true;
        }

        /// <summary>
        /// 绑定设备信息登记到报表
        /// </summary>
        private bool BindDeviceRegisterData(Report report, PrintReportInput input)
        {
            // The device register needs at least one data id.
            if (input.DataIds == null || input.DataIds.Count == 0)
                return false;

            //注册主表数据源
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetDeviceRegisterPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByIdsInput { Ids = input.DataIds });
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;
            // Unlike every other main-source registration in this handler, this one passes false
            // as the boolean argument where the others pass true.
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", false,
                new Dictionary<string, string>
                {
                    { "RegistrationDate", "登记日期" }, { "DeviceSN", "设备编号" }, { "DeviceName", "设备名称" },
                    { "DeviceModel", "设备型号" }, { "Factory", "生产厂家" }, { "FactoryDate", "出厂日期" },
                    { "DeviceStatus", "运行情况" }, { "StoragePlace", "存放地点" },
                    { "ResponsiblePersonName", "保管人" }, { "Remark", "备注" }
                });

            // Only a main source is registered for the device register.
            return true;
        }

        /// <summary>
        /// 绑定药品召回记录数据到报表
        /// </summary>
        private bool BindDrugRecallData(Report report, PrintReportInput input)
        {
            // The recall record needs at least one data id.
            if (input.DataIds == null || input.DataIds.Count == 0)
                return false;

            //注册主表数据源
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetDrugRecallPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByIdsInput { Ids = input.DataIds });
            // A reply without main rows ends the bind with false.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "RecallDate", "召回日期" }, { "DrugName", "药品名称" }, { "Manufacturer", "生产厂家" },
                    { "DRNo", "召回单号" }, { "BatchNo", "批号" }, { "Methods", "召回方式" },
                    { "RecallQuantity", "召回数量" }, { "RecallReason", "召回原因" }
                });

            // Only a main source is registered for the recall record.
            return true;
        }

        /// <summary>
        /// 绑定退货单数据到报表
        /// </summary>
        private bool BindRtnoutData(Report report, PrintReportInput input)
        {
            // Return-out printing is keyed by order numbers.
            if (input.OrderNos == null || input.OrderNos.Count == 0)
                return false;

            //调用 API 获取退货单打印数据
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetRtnoutPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByOrderNosInput { OrderNos = input.OrderNos });
            // Only Main is required. Detail may be empty or null when this check passes.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;

            //绑定主单数据
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "OrderNo", "退货单号" }, { "OrderTime", "退货时间" }, { "BuyinOrderNo", "原入库单号" },
                    { "SupplierName", "供应商" }, { "TotalAmt", "合计金额" }, { "RtnOperatorName", "操作员" },
                    { "HandlerName", "经手人" }, { "ReturnRsn", "退货原因" }, { "Remark", "备注" }
                });

            //绑定明细数据
            ReportDataBindHelper.RegisterDataSource(report, printData.Detail, "明细", "DataDetails",
                "[明细.退货单号]==[主单.退货单号]", false,
                new Dictionary<string, string>
                {
                    { "OrderNo", "退货单号" }, { "GoodName", "商品名称" }, { "Spec", "规格" }, { "Factory", "生产厂家" },
                    { "BatchNo", "批号" }, { "GoodsUnit", "单位" }, { "RtnoutQuantity", "退货数量" },
                    { "Price", "单价" }, { "TotalAmt", "合计金额" }
                });
            // Detail rows join to main rows on 退货单号, the name given to OrderNo in both maps.
            // BuyinOrderNo is exposed separately as 原入库单号.
            return true;
        }

        /// <summary>
        /// 绑定拒收单数据到报表
        /// </summary>
        private bool BindRejectData(Report report, PrintReportInput input)
        {
            // Reject printing is keyed by order numbers.
            if (input.OrderNos == null || input.OrderNos.Count == 0)
                return false;

            //调用 API 获取拒收单打印数据
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetRejectPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByOrderNosInput { OrderNos = input.OrderNos });
            // A reply without main rows ends the bind with false.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;

            //绑定主单数据
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "OrderNo", "拒收单号" }, { "OrderTime", "拒收时间" }, { "TakeoverOrderNo", "收货单号" },
                    { "SupplierName", "供应商" }, { "TotalAmt", "合计金额" }, { "HandlerName", "经手人" },
                    { "Remark", "备注" }
                });

            //绑定明细数据
            ReportDataBindHelper.RegisterDataSource(report, printData.Detail, "明细", "DataDetails",
                "[明细.拒收单号]==[主单.拒收单号]", false,
                new Dictionary<string, string>
                {
                    { "OrderNo", "拒收单号" }, { "GoodName", "商品名称" }, { "Spec", "规格" }, { "Factory", "生产厂家" },
                    { "GoodsUnit", "单位" }, { "RecvQuantity", "到货数量" }, { "QualifiedQuantity", "合格数量" },
                    { "UnQualifiedQuantity", "拒收数量" }, { "UnqlfRsn", "拒收原因" }, { "Price", "单价" },
                    { "TotalAmt", "合计金额" }
                });
            // The join uses 拒收单号. The same DTO property can carry a different column name per
            // module: UnQualifiedQuantity is 拒收数量 here but 不合格数量 in the stock-in binder, so
            // templates must use the module's own names.
            return true;
        }

        /// <summary>
        /// 绑定零售小票数据到报表（通过 WebApi 获取）
        /// </summary>
        private bool BindSaleReceiptData(Report report, PrintReportInput input)
        {
            // Receipt printing is keyed by order numbers.
            if (input.OrderNos == null || input.OrderNos.Count == 0)
                return false;

            //调用 API 获取销售小票打印数据
            var apiReq = new Jalvanor.Erp.Windows.Busi.WebApi.Requests.GetSaleReceiptPrintDataRequest();
            var printData = apiReq.Execute(new Jalvanor.Erp.Models.ShellApi.ShellPrintByOrderNosInput { OrderNos = input.OrderNos });
            // Only Main is required before the reprint flag is applied and both sources are
            // registered.
            if (printData == null || printData.Main == null || printData.Main.Count == 0)
                return false;

            //确定是否重打印
            var isReprint = (input.Operation ?? "").Trim().ToLower() == "reprint";

            //标记主单的重打状态
            foreach (var dto in printData.Main)
            {
                // Every main row gets the same flag, set before registration so the template sees
                // it as 是否重打. "reprint" in any case, with surrounding spaces trimmed, gives true,
                // and anything else including null gives false. Because HandleInternal sends
                // reprint to the preview branch, a reprint request shows a preview with this flag
                // set.
                dto.IsReprint = isReprint;
            }

            //绑定主单数据
            ReportDataBindHelper.RegisterDataSource(report, printData.Main, "主单", "DataMain", "", true,
                new Dictionary<string, string>
                {
                    { "StoreName", "门店名" }, { "OrderNo", "销售单号" }, { "OrderTime", "销售时间" },
                    { "PosCode", "款台" }, { "CashierName", "收银员" }, { "MemberNo", "会员号" },
                    { "ItemCount", "品种数" }, { "TotalQuantity", "总数量" }, { "TotalSaleAmt", "商品合计" },
                    { "TotalDiscountAmt", "优惠金额" }, { "MolingAmt", "抹零" }, { "TotalAmt", "实收金额" },
                    { "PayTypeName", "支付方式" }, { "CashPayAmt", "现金" }, { "ChangeAmt", "找零" },
                    { "ElecPayAmt", "收款码" }, { "MemberCardPayAmt", "会员卡" }, { "YbPayAmt", "医保" },
                    { "MemberPointsAddAmt", "本次积分" }, { "Remark", "备注" }, { "ReceivedAmt", "收取" },
                    { "IsReprint", "是否重打" }, { "ChnTitle", "清单中文标题" }, { "EngTitle", "清单英文标题" },
                    { "AdMsg", "广告语" }, { "ChnTailTag", "中文尾标" }, { "EngTailTag", "英文尾标" },
                    { "TraceCodes", "追溯码" }
                });

            //绑定明细数据
            ReportDataBindHelper.RegisterDataSource(report, printData.Detail, "明细", "DataDetails",
                "[明细.销售单号]==[主单.销售单号]", false,
                new Dictionary<string, string>
                {
                    { "OrderNo", "销售单号" }, { "GoodName", "商品名称" }, { "Spec", "规格" },
                    { "TradingUnit", "单位" }, { "BatchNo", "批号" }, { "Quantity", "数量" },
                    { "SalePrice", "原价" }, { "Price", "单价" }, { "TotalAmt", "金额" },
                    { "Aprvno", "批准文号" }, { "Factory", "生产厂家" }, { "FactoryAddress", "产地" },
                    { "UsefulDateEx", "有效期" }
                });
            // Details join to main rows on 销售单号. UsefulDateEx rather than a plain date property is
            // the source of the 有效期 column.
            return true;
        }
        /// <summary>
        /// 医保结算单设计数据源注册（仅设计模式）- FastReport 原生版本
        /// </summary>
        private bool BindYbReceiptDesignData(Report report, PrintReportInput input)
        {
            // Outside design mode this returns false. Preview or print of this module therefore
            // ends at the caller's no-data warning, and only the designer gets these sources.
            if ((input.Operation ?? "").Trim().ToLower() != "design")
                return false;

            //注册空数据源，便于报表设计器列出可用的数据源
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.setlinfo_2102>(), "结算信息");
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.setldetail_2102>(), "结算基金分项信息");
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.print_detlcutinfo_2102>(), "明细分割信息");
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.print_entinfo>(), "定点信息");
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.insuinfo>(), "参保信息");
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.print_salehead>(), "销售信息");
            return true;
        }

        /// <summary>
        /// 医保退费单设计数据源注册（仅设计模式）- FastReport 原生版本
        /// </summary>
        private bool BindYbReturnReceiptDesignData(Report report, PrintReportInput input)
        {
            // Outside design mode this returns false, so only the designer is served.
            if ((input.Operation ?? "").Trim().ToLower() != "design")
                return false;

            //注册空数据源，便于报表设计器列出可用的数据源
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.setlinfo_2102>(), "结算信息");
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.print_entinfo>(), "定点信息");
            // The return receipt registers three sources, against six for the settlement receipt.
            // It uses insuinfo_print for 参保信息 where the settlement receipt uses insuinfo.
            RegisterDesignSource(report, new List<Jalvanor.Erp.Models.YiBao.SdkDto.insuinfo_print>(), "参保信息");
            return true;
        }

        /// <summary>
        /// Unlike the business binders, this applies no field-to-column mapping and no filter, so
        /// fields keep the DTO property names as declared.
        /// </summary>
        private static void RegisterDesignSource<T>(Report report, List<T> data, string name)
        {
            report.RegisterData(data, name);
            // FastReport leaves a newly registered source disabled until Enabled is set, so it is
            // looked up by the same name right after registration.
            var ds = report.GetDataSource(name);
            // If the lookup by name finds nothing, enabling is skipped and the method returns
            // silently.
            if (ds != null)
                ds.Enabled = true;
        }
        #endregion
    }
}
